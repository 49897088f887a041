/*
 * Shows a localized loading text, asks Unity to unload unused assets, then after one second loads
 * the scene named by GameSystem's nextScene, first destroying, showing or hiding the shared world
 * background to suit that target.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonoLoad : MonoBehaviour {

	public UILabel loadingLabel;

	static Dictionary<string, int> gs;

	void Start () {
		loadingLabel.text = GameSystem.GetText("TEXT_LOADING");
		Resources.UnloadUnusedAssets ();
		
		Invoke( "nextScene" , 1.0f );
	}
	
	void nextScene()
	{
		// Any other scene name leaves the background untouched.
		if( GameSystem.Sys().worldBackgroundObj != null )
		{
			switch( GameSystem.Sys().nextScene )
			{
			case "Home":
				GameObject.Destroy( GameSystem.Sys().worldBackgroundObj );
				break;
			case "Menu":
				GameSystem.Sys().worldBackgroundObj.SetActive( true );
				break;
			case "Battle":
				GameSystem.Sys().worldBackgroundObj.SetActive( false );
				break;
			}
		}

		UnityEngine.SceneManagement.SceneManager.LoadScene( GameSystem.Sys().nextScene );
	}
}
