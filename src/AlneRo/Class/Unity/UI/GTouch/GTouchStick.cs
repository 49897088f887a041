/*
 * Virtual joystick: while the state is press, drag or enter, the first pointer's world position
 * becomes an offset from this object, or from the press point in Relative mode. The offset passes
 * a dead zone and a radius clamp, and is exposed with its length and an angle measured clockwise
 * from up.
 */
using UnityEngine;

public class GTouchStick : GTouch
{
	#region public parameters
	public enum Mode
	{
		Absolute,
		Relative
	}

	/// <summary>
	/// Relative mode moves the origin to the touch point on press or enter.
	/// </summary>
	public Mode stickMode;

	public float stickDeadZone;     // floating range (0, 1)
	public float stickMaxRadius = 1; // floating range (0, 1)
	#endregion

	#region private parameters
	private float distance;
	private Vector2 stickOrigin = Vector2.zero;
	private Vector2 stickRelative = Vector2.zero;
	/// <summary>
	/// -1 means no input; otherwise degrees from 0 to below 360.
	/// </summary>
	private float angle = -1;
	#endregion

	#region private function
	void Start()
	{
		this.setStickMode(stickMode);
	}
	#endregion

	#region public function
	/// <summary>
	/// Clears origin, offset, angle and distance, so a mode switch drops any current input.
	/// </summary>
	public void setStickMode(Mode mode)
	{
		stickMode = mode;
		this.stickOrigin = Vector2.zero;
		this.stickRelative = Vector2.zero;
		this.angle = -1;
		this.distance = 0;
	}

	public Mode getStickMode()
	{
		return stickMode;
	}

	public float getAngle()
	{
		return this.angle;
	}

	public float getDistance()
	{
		return this.distance;
	}
	public Vector2 getStickOrigin()
	{
		return stickOrigin;
	}

	public Vector2 getStickRelative()
	{
		return stickRelative;
	}
	#endregion

	protected override void updateTouch()
	{
		if (stickMode == Mode.Relative)
		{
			if (
				getState() == TOUCH_PRESS ||
				getState() == TOUCH_ENTER
				)
			{
				stickOrigin = useCamera.ScreenToWorldPoint(getPointerInScreen(0)) - transform.position;
			}
		}

		if (
			getState() == TOUCH_PRESS ||
			getState() == TOUCH_DRAG ||
			getState() == TOUCH_ENTER
			)
		{
			stickRelative = useCamera.ScreenToWorldPoint(getPointerInScreen(0)) - transform.position;
			stickRelative = stickRelative - stickOrigin;

			distance = stickRelative.magnitude;
			// At or inside the dead zone the stick reports no input.
			if (distance <= stickDeadZone)
			{
				stickRelative = Vector2.zero;
				angle = -1;
				distance = 0;
			}
			else
			{
				if (distance > stickMaxRadius)
				{
					stickRelative = Vector2.ClampMagnitude(stickRelative, stickMaxRadius);
					distance = stickMaxRadius;
				}

				// Vector2.Angle is unsigned, so left-pointing input is negated and wrapped; right
				// gives 90, down 180 and left 270.
				angle = Vector2.Angle(Vector2.up, stickRelative);

				float angleToR = Vector2.Angle(Vector2.right, stickRelative);
				if (angleToR > 90)
				{
					angle = -angle;
				}
				angle = (angle + 360) % 360;
			}
		}
		else
		{
			stickOrigin = Vector2.zero;
			stickRelative = Vector2.zero;
			angle = -1;
			distance = 0;
		}
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();

		// Only Absolute mode draws the circles, since the Relative origin moves with each press.
		if (stickMode == Mode.Absolute)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(transform.position, stickDeadZone);

			Gizmos.color = Color.blue;
			Gizmos.DrawWireSphere(transform.position, stickMaxRadius);
		}
	}
}
