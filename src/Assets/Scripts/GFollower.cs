/*
 * Moves its object each LateUpdate toward a point derived from a target object, can turn it to
 * face that target, and then adds a short shake offset. keepType picks the point, smoothType eases
 * toward it from the current position, and positionFix shifts the result. The work is done in
 * world space, or in the parent's local space when isWorldSpace is off and a parent exists.
 * Shake() only arms state that LateUpdate plays out frame by frame.
 */
using UnityEngine;


[AddComponentMenu("GDK/ACT/GFollower")]
public class GFollower : MonoBehaviour
{
	public GameObject followTarget;
	public enum KeepType
	{
		Relative,
		Distance,
		Transform,
		RelativeDistance,
		TransformDistance,
	}
	
	public enum SmoothType
	{
		None,
		Toward,
		Lerp,
		Slerp,
		SmoothDamp,
	}
	public bool isWorldSpace=true;
	
	public bool isLookAtTarget=true;
	public Vector3 lookAtOffset=new Vector3(0,2,0);
	public Vector3 positionFix;
	/// <summary>
	/// Last positionFix applied. It is subtracted from the current position before smoothing, so
	/// the fixed offset is not fed back into the easing and is added once per frame instead of
	/// piling up.
	/// </summary>
	private Vector3 positionFixStamp;
	
	public SmoothType smoothType;
	public float smoothMove=1f;
	public float smoothRotate=1f;
	private Vector3 smoothMoveVelocity;
	private Vector3 smoothRotateVelocity;
	
	public KeepType keepType;
	public Vector3 relativeKeep=new Vector3(0,6,-8);
	public float distanceKeep=10;
	public float distanceUp=8;
	
	//shake
	private bool isShaking;
	private Vector3 shakeAmount;
	private float currentTime;
	private float totalTime;
	private float shakeMagnitude;
	private int shakeDirection;
	public void Shake(){Shake(0.2f,0.1f);}
	public void Shake(float time,float magnitude)
	{
		currentTime=0;
		totalTime=time;
		shakeMagnitude=magnitude;
		
		isShaking=true;
		shakeAmount=Vector3.zero;
		// The random sign decides whether the shake diagonal leans up or down along the object's
		// own up axis.
		shakeDirection=Random.Range(0,2)==0?1:-1;
	}
	
	
	/// <summary>
	/// Local space is used only when isWorldSpace is off and a parent exists, since the local
	/// conversions need transform.parent.
	/// </summary>
	private bool isUseWorldSpace(){return isWorldSpace||transform.parent==null;}
	private void LateUpdate()
	{
		if(followTarget!=null)
		{
			Vector3 followPosition;
			if(isUseWorldSpace())
			{
				followPosition=followTarget.transform.position;
			}
			else
			{
				followPosition=transform.parent.InverseTransformPoint(followTarget.transform.position);
			}
			
			#region KeepType
			Vector3 finalPosition=followPosition;
			switch(keepType)
			{
			case KeepType.Relative:
				finalPosition+=relativeKeep;
				break;
			case KeepType.Distance:
				// Keeps the current horizontal bearing from the target. The y part is dropped so
				// the height comes only from distanceUp.
				Vector3 transToFollow=(isUseWorldSpace()?transform.position:transform.localPosition)-followPosition;
				transToFollow.y=0;
				
				// Height is distanceUp capped at distanceKeep, and the horizontal leg makes the
				// total distance equal distanceKeep. Example: distanceKeep 10 and distanceUp 8
				// give height 8 and side sqrt(100-64)=6; with distanceUp 12 the height is 10 and
				// the side 0, straight above.
				float disKeep=distanceKeep<distanceUp?distanceKeep:distanceUp;
				float sideDis=Mathf.Pow(distanceKeep,2)-Mathf.Pow(disKeep,2);
				sideDis=Mathf.Sqrt(sideDis);
				finalPosition+=transToFollow.normalized*sideDis+new Vector3(0,disKeep,0);
				break;
			case KeepType.Transform:
				// Offsets along the target's own axes, so the follow point turns with the target.
				finalPosition+=followTarget.transform.right*relativeKeep.x+
										 followTarget.transform.up*relativeKeep.y+
										 followTarget.transform.forward*relativeKeep.z;
				break;
			case KeepType.RelativeDistance:
				// Direction comes from relativeKeep and the length is fixed at distanceKeep.
				finalPosition+=relativeKeep.normalized*distanceKeep;
				break;
			case KeepType.TransformDistance:
				Vector3 trans=relativeKeep.normalized*distanceKeep;
				finalPosition+=followTarget.transform.right*trans.x+
										 followTarget.transform.up*trans.y+
										 followTarget.transform.forward*trans.z;
				break;
			}
			#endregion
			
			Vector3 self=isUseWorldSpace()?transform.position:transform.localPosition;
			self-=positionFixStamp;
			#region Smooth
			switch(smoothType)
			{
			case SmoothType.Toward:
				// With None, finalPosition is left as computed and the object snaps to it.
				// MoveTowards steps at most smoothMove units per second, while Lerp and Slerp
				// close the fraction smoothMove*deltaTime of the gap each frame.
				finalPosition=Vector3.MoveTowards(self,finalPosition,smoothMove*Time.deltaTime);
				break;
			case SmoothType.Lerp:
				finalPosition=Vector3.Lerp(self,finalPosition,smoothMove*Time.deltaTime);
				break;
			case SmoothType.Slerp:
				finalPosition=Vector3.Slerp(self,finalPosition,smoothMove*Time.deltaTime);
				break;
			case SmoothType.SmoothDamp:
				// SmoothDamp reads smoothMove as a smoothing time and keeps its own velocity
				// between frames.
				finalPosition=Vector3.SmoothDamp(self,finalPosition,ref smoothMoveVelocity,smoothMove);
				break;
			}
			#endregion
			
			finalPosition+=positionFix;
			
			positionFixStamp=positionFix;
			
			if(isUseWorldSpace()){
				transform.position=finalPosition;
			}else{
				transform.localPosition=finalPosition;
			}
			
			
			if(isLookAtTarget)
			{
				Vector3 lookatDir;
				if(isUseWorldSpace())
				{
					lookatDir=followTarget.transform.position+lookAtOffset-transform.position;
				}
				else
				{
					lookatDir=transform.parent.InverseTransformPoint(followTarget.transform.position)+lookAtOffset-transform.localPosition;
				}
				// Rotation reuses smoothType, with smoothRotate as the rate or smoothing time.
				// Slerp shares the Lerp branch.
				switch(smoothType)
				{
				case SmoothType.None:
					transform.forward=lookatDir;
					break;
				case SmoothType.Toward:
					transform.forward=Vector3.RotateTowards(transform.forward,lookatDir,smoothRotate*Time.deltaTime,0);
					break;
				case SmoothType.Lerp:
				case SmoothType.Slerp:
					transform.forward=Vector3.Lerp(transform.forward,lookatDir,smoothRotate*Time.deltaTime);
					break;
				case SmoothType.SmoothDamp:
					transform.forward=Vector3.SmoothDamp(transform.forward,lookatDir,ref smoothRotateVelocity,smoothRotate);
					break;
				}
			}
		}
		
		#region Shake
		if(isShaking)
		{
			currentTime+=Time.deltaTime;
			// p is the shake progress in 0..1. A zero duration jumps straight to the end.
			float p=totalTime==0?1:Mathf.Clamp01(currentTime/totalTime);
			Vector3 d=(transform.right+transform.up*shakeDirection)*shakeMagnitude;
			// The offset follows one triangle cycle along d: up to d at a quarter, back to zero at
			// half, down to -d at three quarters, and back to zero at the end.
			if(p>=0f&&p<=0.25f)
			{
				shakeAmount=d*p/0.25f;
			}
			else if(p>0.25f&&p<=0.5f)
			{
				shakeAmount=d-d*(p-0.25f)/0.25f;
			}
			else if(p>0.5f&&p<=0.75f)
			{
				shakeAmount=-d*(p-0.5f)/0.25f;
			}
			else if(p>0.75f&&p<=1f)
			{
				shakeAmount=-d+d*(p-0.75f)/0.25f;
			}
			
			// At the end the offset is zeroed, so the last frame adds nothing and shaking stops.
			if(p==1)
			{
				isShaking=false;
				shakeAmount=Vector3.zero;
			}
			
			// This runs after the follow step and outside it, so the shake also plays when
			// followTarget is null.
			if(isUseWorldSpace())
				transform.position+=shakeAmount;
			else
				transform.localPosition+=shakeAmount;
		}
		#endregion
	}
}
