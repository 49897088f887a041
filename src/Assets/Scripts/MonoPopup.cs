/*
 * A single shared modal dialog: init registers the instance and the button handlers, and popup
 * fills in the message, shows either one OK button or a Yes/No pair, and animates the mask and
 * content in. Clicks are ignored until the opening animation calls setState. After that, a click
 * animates the dialog out, and onPopupClosed sends the selection index to the listener's named
 * method. Pop returns null until init has run.
 */
using UnityEngine;

public class MonoPopup : MonoBehaviour {
	
	private static MonoPopup _instance;

	private const int STATE_ANIMATING = 0;
	private const int STATE_UPDATE = 1;

	private int popupState;
	
	private GameObject listener;
	
	private string callback;
	
	public UISprite maskSprite;
	
	public GameObject contentObj;
	
	public UILabel messageLabel;
	
	public UIButton yesButton;
	
	public UIButton noButton;
	
	public UIButton okButton;
	
	public UILabel btnYesLabel;
	
	public UILabel btnNoLabel;
	
	public UILabel btnOKLabel;

	public UIToggle checkBoxToggle;
	public UILabel checkBoxLabel;
	
	public static MonoPopup Pop()
	{
		return _instance;
	}
	
	public void init()
	{
		_instance = this;
		
		gameObject.SetActive( false );
		
		UIEventListener.Get( yesButton.gameObject ).onClick = onButtonClick;
		UIEventListener.Get( noButton.gameObject ).onClick = onButtonClick;
		UIEventListener.Get( okButton.gameObject ).onClick = onButtonClick;
	}
	
	public void popup ( 
	                   string message , 
	                   string[] buttons ,
	                   GameObject listener ,
	                   string callback )
	{
		this.listener = listener;
		
		this.callback = callback;
		
		messageLabel.text = message;
		
		// With any count other than one or two, the buttons keep whatever active state and labels
		// the previous popup left.
		if( buttons.Length == 1 )
		{
			yesButton.gameObject.SetActive( false );
			noButton.gameObject.SetActive( false );
			okButton.gameObject.SetActive( true );
			
			btnOKLabel.text = buttons[0];
		}
		else if( buttons.Length == 2 )
		{
			yesButton.gameObject.SetActive( true );
			noButton.gameObject.SetActive( true );
			okButton.gameObject.SetActive( false );
			
			btnYesLabel.text = buttons[0];
			btnNoLabel.text = buttons[1];
		}
		
		gameObject.SetActive( true );
		popupState = STATE_ANIMATING;
		
		// Starting fully transparent and at zero scale lets the 0.4 second tween fade the mask up
		// to half alpha while the content eases out to full size.
		maskSprite.alpha = 0;
		contentObj.transform.localScale = Vector3.zero;
		
		CocosAction.RunAction( gameObject , CCSequence.Create(
								CCSpawn.Create(
									CCNGUIAlphaTo.Create( 0.4f , maskSprite , 0 , 0.5f ) ,
									CCEaseBackOut.Create(
										CCScaleTo.Create( contentObj , 0.4f , Vector3.one ) ) ) ,
							 	CCCallFunc.Create( gameObject , "setState" , STATE_UPDATE )
									) );
	}

	void setState( int state )
	{
		popupState = state;
	}
	
	void onButtonClick( GameObject btnObj )
	{
		if( popupState != STATE_UPDATE )
		{
			return;
		}

		GAudio.PlaySFX( "SFX/decision3" , false );

		// Yes and OK both give 0 and No gives 1; any other object also leaves 0.
		int selection = 0;
		
		if( btnObj == yesButton.gameObject || btnObj == okButton.gameObject )
		{
			selection = 0;
		}
		else if( btnObj == noButton.gameObject )
		{
			selection = 1;
		}
		
		// Going back to the animating state blocks repeated clicks while the closing tween runs.
		popupState = STATE_ANIMATING;
		
		CocosAction.RunAction( gameObject , CCSequence.Create(
								CCSpawn.Create(
									CCNGUIAlphaTo.Create( 0.4f , maskSprite , 0.5f , 0 ) ,
									CCEaseBackIn.Create(
										CCScaleTo.Create( contentObj , 0.4f , Vector3.zero ) ) ) ,
								CCCallFunc.Create( gameObject , "onPopupClosed" , selection )
									) );
	}
	
	void onPopupClosed( int selection )
	{
		gameObject.SetActive( false );
		
		// Without a listener the dialog only closes; the callback is found by method name through
		// SendMessage.
		if( listener != null )
		{
			listener.SendMessage( callback , selection );
		}
	}
}
