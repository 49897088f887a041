/*
 * Runs the startup sequence. A white background fades in and holds for two seconds, or until a
 * touch. It then fades out, the app leaves fullscreen, and it can sign in to Google Play Games
 * before loading the Home scene. The steps are chained through CocosAction sequences whose
 * CCCallFunc entries name methods by string, so renaming those methods silently breaks the chain.
 * Login shows an opt-in popup, authenticates returning users directly, or skips to offline play,
 * and these branches lead to nextScene.
 */
using UnityEngine;

public class MonoInit : MonoBehaviour {
	
	public MonoPopup popupWindow;

	public UISprite whiteBGSprite;

	public GTouch fullscreenTouch;

	public UILabel syncronizingLabel;

	private bool isShowingLogo;
	
	void Start () {
		popupWindow.gameObject.SetActive( false );
		syncronizingLabel.gameObject.SetActive( false );

		whiteBGSprite.gameObject.SetActive( true );
		whiteBGSprite.alpha = 0.0f;

		isShowingLogo = false;

		// Fades the sprite from alpha 0 to 1 over one second. Only then does it allow
		// touch-skipping, and after a further two seconds it closes the logo on its own.
		CocosAction.RunAction( gameObject , CCSequence.Create(
				CCNGUIAlphaTo.Create( 1.0f , whiteBGSprite , 0.0f , 1.0f ),
				CCCallFunc.Create( gameObject , "setShowingLogo" , true ),
				CCDelayTime.Create( 2.0f ),
				CCCallFunc.Create( gameObject , "closeLogo" )
				) );
	}

	void disableFullscreen()
	{
		Screen.fullScreen = false;
	}

	void Update()
	{
		// A touch counts only after the fade-in ends, and closeLogo clears the flag, so repeated
		// presses cannot restart the fade-out.
		if( isShowingLogo && fullscreenTouch.getState() == GTouch.TOUCH_PRESS )
		{
			closeLogo();
		}
	}

	void setShowingLogo( bool isShowing )
	{
		this.isShowingLogo = isShowing;
	}

	void closeLogo()
	{
		// Cancels the pending timed closeLogo call from Start, so a touch-skip does not run the
		// fade-out twice.
		CocosAction.StopAllActions( gameObject );

		isShowingLogo = false;

		CocosAction.RunAction( gameObject , CCSequence.Create(
				CCNGUIAlphaTo.Create( 1.0f , whiteBGSprite , 1.0f , 0.0f ),
				CCSetActive.Create( whiteBGSprite.gameObject , false ),
				CCDelayTime.Create( 0.1f ),
				CCCallFunc.Create( gameObject , "disableFullscreen" ),
				CCDelayTime.Create( 0.2f ),
				CCCallFunc.Create( gameObject , "initSocial" )
				));

	}

	void initSocial()
	{
		if( CONST.FUNCTION_GPGS == false )
		{
			nextScene();
			return;
		}

		GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new
			GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
				.EnableSavedGames()
				.RequireGooglePlus()
					.Build();
		// The platform is activated before the reachability check, so even offline launches
		// register it.
		GooglePlayGames.PlayGamesPlatform.InitializeInstance( config );
		GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
		GooglePlayGames.PlayGamesPlatform.Activate();

		if( Application.internetReachability == NetworkReachability.NotReachable )
		{
			nextScene();
			return;
		}

		if( GameSystem.Sys().isAlreadyLogin )
		{
			loginGooglePlus();
		}
		else
		{
			// Because this branch runs only when the flag is false, the checkbox below always
			// starts unchecked.
			if( GameSystem.Sys().loginDontHintFlag == false )
			{
				popupWindow.gameObject.SetActive( true );
				popupWindow.messageLabel.text = GameSystem.GetText("TEXT_LOGIN_GOOGLE");
				popupWindow.checkBoxLabel.text = GameSystem.GetText("TEXT_LOGIN_HINT");
				popupWindow.btnYesLabel.text = GameSystem.GetText("TEXT_BTN_YES");
				popupWindow.btnNoLabel.text = GameSystem.GetText("TEXT_BTN_NO");
				
				UIEventListener.Get( popupWindow.yesButton.gameObject ).onClick = onPopupPressed;
				UIEventListener.Get( popupWindow.noButton.gameObject ).onClick = onPopupPressed;
				popupWindow.checkBoxToggle.value = GameSystem.Sys().loginDontHintFlag;

				// Scales the popup from zero to full size with a back-out ease.
				popupWindow.transform.localScale = Vector3.zero;
				CocosAction.RunAction( popupWindow.gameObject,
				                      CCEaseBackOut.Create(
						CCScaleTo.Create( popupWindow.gameObject , 0.4f , Vector3.one ) ) );
			}
			else
			{
				nextScene();
			}
		}
	}

	/// <summary>
	/// Storing true here makes initSocial skip the popup and go straight to nextScene on later
	/// calls.
	/// </summary>
	public void onLoginHintCheckBoxChanged( bool value )
	{
		GameSystem.Sys().loginDontHintFlag = value;
	}

	void onPopupPressed( GameObject btnObj )
	{
		// Both buttons share this handler; each shrinks and hides the popup before continuing.
		if( btnObj == popupWindow.yesButton.gameObject )
		{
			CocosAction.RunAction( popupWindow.gameObject , CCSequence.Create(
					CCEaseBackIn.Create(
						CCScaleTo.Create( popupWindow.gameObject , 0.4f , Vector3.zero ) ),
					CCSetActive.Create( popupWindow.gameObject , false ),
					CCCallFunc.Create( gameObject , "loginGooglePlus" )
					) );
		}
		else if( btnObj == popupWindow.noButton.gameObject )
		{
			CocosAction.RunAction( popupWindow.gameObject , CCSequence.Create(
					CCEaseBackIn.Create(
						CCScaleTo.Create( popupWindow.gameObject , 0.4f , Vector3.zero ) ),
					CCSetActive.Create( popupWindow.gameObject , false ),
					CCCallFunc.Create( gameObject , "nextScene" )
					) );
		}
	}

	void loginGooglePlus()
	{
		Social.localUser.Authenticate((bool success)=>{
			if( success )
			{
				// A first login loads data through synchronizeData, while an already logged-in
				// user skips the load.
				if( GameSystem.Sys().isAlreadyLogin == false )
				{
					synchronizeData();
				}
				else
				{
					onLoadFileEnd();
				}
			}
			else
			{
				// login failed
				// using offline data
				
				nextScene();
			}
		});
	}

	void synchronizeData()
	{
		syncronizingLabel.gameObject.SetActive( true );
		syncronizingLabel.text = GameSystem.GetText("TEXT_SYNCRONIZING");
		GameSystem.LoadFile( onLoadFileEnd );
	}

	void onLoadFileEnd()
	{
		syncronizingLabel.gameObject.SetActive( false );
		// Setting this makes later initSocial calls authenticate directly without the popup.
		GameSystem.Sys().isAlreadyLogin = true;
		nextScene();
	}

	void nextScene()
	{
		GameSystem.LoadScene( "Home" );
	}
}
