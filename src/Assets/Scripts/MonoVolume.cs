/*
 * Drives a horizontal slider. The position value, clamped to 0–1, maps to the focus widget's local
 * x so that its edges stay inside the bar range, and dragging writes the same mapping back. Each
 * Update can first refresh both box sizes from their widgets. A press or drag on the bar touch
 * then starts a drag, which follows the full-screen pointer until that touch is neither pressed
 * nor dragged. In the editor, the selection gizmo draws both boxes.
 */
using UnityEngine;

public class MonoVolume : MonoBehaviour
{
	private const int STATE_NONE = 0;
	private const int STATE_DRAG = 1;
	
	public UIWidget barRangeWidget;
	public Vector2 barRangeSize;
	public bool barRangeAutoMatch;
	
	public UIWidget focusWidget;
	public Vector2 focusSize;
	public bool focusAutoMatch;

	public GTouchScroll fullscreenTouch;

	public GTouch barRangeTouch;
	
	private int state;
	
	private float _position;
	public float position
	{
		get{return _position;}
		set{
			_position = Mathf.Clamp01( value );
			Vector3 pos = focusWidget.transform.localPosition;
			// Example: a bar width of 200 and a focus width of 20 give a travel of 180, so
			// position 0.5 gives 90. The shift below, bar x minus 90, then centres the focus on
			// the bar.
			pos.x = _position * ( barRangeSize.x - focusSize.x );
			
			pos.x += barRangeWidget.transform.localPosition.x - ( barRangeSize.x - focusSize.x ) * 0.5f;

			focusWidget.transform.localPosition = pos;
			}
	}

	void Update()
	{
		autoMatchSize();

		// A drag starts only from the bar touch but is tracked with the full-screen touch, so the
		// knob keeps following a finger that slides off the bar.
		if( state == STATE_NONE )
		{
			if( barRangeTouch.getState() == GTouch.TOUCH_PRESS ||
			   barRangeTouch.getState() == GTouch.TOUCH_DRAG )
			{
				state = STATE_DRAG;
			}
		}
		
		if( state == STATE_DRAG )
		{
			if( fullscreenTouch.getState() == GTouch.TOUCH_PRESS ||
			   fullscreenTouch.getState() == GTouch.TOUCH_DRAG )
			{
				Vector3 worldPos = fullscreenTouch.getPointerInWorld(0);
				if( focusWidget.transform.parent != null )
				{
					// This converts the pointer into the focus widget's parent space, the same
					// space as the localPosition values used for left and right.
					worldPos = focusWidget.transform.parent.InverseTransformPoint( worldPos );
				}

				float left = barRangeWidget.transform.localPosition.x - ( barRangeSize.x - focusSize.x ) * 0.5f;
				float right = barRangeWidget.transform.localPosition.x + ( barRangeSize.x - focusSize.x ) * 0.5f;
				
				focusWidget.transform.localPosition = new Vector3( 
				                                                  Mathf.Clamp( worldPos.x , left , right ) , 
				                                                  focusWidget.transform.localPosition.y ,
				                                                  focusWidget.transform.localPosition.z );

				// _position is set directly rather than through the setter, because the knob is
				// already placed; a knob at left gives 0 and at right gives 1.
				_position = Mathf.InverseLerp( left , right , focusWidget.transform.localPosition.x );
			}
			else
			{
				state = STATE_NONE;
			}
		}
	}

	void autoMatchSize()
	{
		if( barRangeAutoMatch &&
		   barRangeWidget != null )
		{
			barRangeSize = new Vector2( barRangeWidget.width , barRangeWidget.height );
		}
		
		if( focusAutoMatch &&
		   focusWidget != null )
		{
			focusSize = new Vector2( focusWidget.width , focusWidget.height );
		}
	}

	void OnDrawGizmosSelected()
	{
		// In edit mode Update does not run, so the sizes are refreshed here before drawing.
		if( !Application.isPlaying )
		{
			autoMatchSize();
		}
		
		Gizmos.color = Color.blue;
		if( barRangeWidget != null )
		{
			Gizmos.DrawWireCube( barRangeWidget.transform.position, 
			                    new Vector2( 
					barRangeWidget.transform.lossyScale.x * barRangeSize.x,
					barRangeWidget.transform.lossyScale.y * barRangeSize.y));
		}
		
		if( focusWidget != null )
		{
			Gizmos.DrawWireCube( focusWidget.transform.position, 
			                    new Vector2(
					focusWidget.transform.lossyScale.x * focusSize.x,
					focusWidget.transform.lossyScale.y * focusSize.y));
		}
	}
}
