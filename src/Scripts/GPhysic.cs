/*
 * Moves its object by a simple fixed-step integration. Forces added since the last step become
 * velocity, each velocity axis is pulled toward zero by decrease, and the result is applied
 * through a CharacterController when one exists, or to the transform otherwise. An optional magnet
 * pulls the object toward magnetTarget or magnetPoint with a speed that grows each step, and snaps
 * it onto that point once it overshoots. Forces last one step, while gravity is added again every
 * step. Ground contact zeroes vertical velocity and sets the flag IsOnGround returns.
 */
using UnityEngine;

[AddComponentMenu("GDK/ACT/GPhysic")]
public class GPhysic : MonoBehaviour
{
	public bool isWorldSpace=true;
	
	public Vector3 startPush;
	
	public Vector3 decrease;//the force for stop, not the speed.

	public bool useGravity;
	public Vector3 gravityForce;
	
	public bool useMagnet;
	public float magnetForce;
	public GameObject magnetTarget;
	public Vector3 magnetPoint;
	public float magnetCloseRadius;
	public GameObject magnetCloseListener=null;
	public string magnetCloseCallback=null;

	
	private Vector3 force=Vector3.zero;
	private Vector3 velocity;
	
	private float magnetCount;
	
	private Vector3 decreaseStamp;
	private float decreaseTempTime;
	/// <summary>
	/// -1 means no temporary decrease is active. Otherwise it counts seconds since
	/// SetDecreaseForTime.
	/// </summary>
	private float decreaseTempTimeCount=-1;
	
	private CharacterController characterController;
	private void Start()
	{
		this.characterController=GetComponent<CharacterController>();
		// startPush is queued as force, so the first step turns it into a velocity of
		// startPush*fixedDeltaTime.
		this.AddForce(startPush.x,startPush.y,startPush.z);
	}
	
	void FixedUpdate()
	{
		float deltaTime=Time.fixedDeltaTime;
		float deltaTimeSqr=deltaTime*deltaTime;
		
		if(useGravity)force+=gravityForce;
		
		//calc velocity
		velocity+=force*deltaTime;
		// Force is consumed here, so a value given to AddForce or SetForce acts for one step only.
		force=Vector3.zero;
		//calc decrease
		float decreaseX=decrease.x*deltaTimeSqr;
		float decreaseY=decrease.y*deltaTimeSqr;
		float decreaseZ=decrease.z*deltaTimeSqr;
		velocity.x=Mathf.MoveTowards(velocity.x,0,decreaseX);
		velocity.y=Mathf.MoveTowards(velocity.y,0,decreaseY);
		velocity.z=Mathf.MoveTowards(velocity.z,0,decreaseZ);

		// Velocity is applied as a per-step displacement, without another deltaTime factor.
		moveObject(velocity);
		
		//magnet
		if(useMagnet)
		{
			//target
			Vector3 finishRoute;
			if(magnetTarget!=null)
			{
				if(isWorldSpace || transform.parent==null){
					finishRoute=magnetTarget.transform.position;
				}else{
					finishRoute=transform.parent.InverseTransformPoint(magnetTarget.transform.position);
				}
			}
			else
			{
				finishRoute=magnetPoint;
			}
			
			Vector3 originalDirection=(finishRoute-(isWorldSpace?transform.position:transform.localPosition)).normalized;
			
			// magnetCount grows by magnetForce every step, so the pull speeds up until ClearMagnet
			// or an overshoot resets it.
			magnetCount+=magnetForce;
			Vector3 magnetRoute=originalDirection * magnetCount;
			
			moveObject(magnetRoute*deltaTimeSqr);

			
			Vector3 endRoute;
			if(magnetTarget!=null)
			{
				if(isWorldSpace || transform.parent==null){
					endRoute=magnetTarget.transform.position;
				}else{
					endRoute=transform.parent.InverseTransformPoint(magnetTarget.transform.position);
				}
			}
			else
			{
				endRoute=magnetPoint;
			}
			// The direction to the target is taken again after the move. A turn of more than 90
			// degrees means the object passed the target.
			endRoute=(endRoute-(isWorldSpace?transform.position:transform.localPosition)).normalized;
			
			float angle=Vector3.Angle(originalDirection,endRoute);
			if(angle>90)
			{
				// On overshoot, the pull and the velocity are reset and the object is moved the
				// rest of the way onto finishRoute.
				magnetCount=0;
				ClearVelocity();
				moveObject(finishRoute-(isWorldSpace?transform.position:transform.localPosition));
			}
			
			if(magnetCloseListener!=null)
			{
				if(Vector3.Distance(finishRoute,isWorldSpace?transform.position:transform.localPosition)<=magnetCloseRadius)
				{
					// The message is sent on every step while the object is within
					// magnetCloseRadius, not only on entry. A missing receiver is ignored.
					magnetCloseListener.SendMessage(magnetCloseCallback,this,SendMessageOptions.DontRequireReceiver);
				}
			}
			
		}
		
		if(decreaseTempTimeCount>=0)
		{
			decreaseTempTimeCount+=deltaTime;
			
			// When the time runs out, the decrease saved at the first SetDecreaseForTime call is
			// restored.
			if(decreaseTempTimeCount>=decreaseTempTime)
			{
				this.SetDecrease(decreaseStamp.x,decreaseStamp.y,decreaseStamp.z);
				decreaseTempTimeCount=-1;
			}
		}
	}

	
	public void SetForce(float fx,float fy,float fz)
	{
		force=new Vector3(fx,fy,fz);
	}
	
	public void AddForce(Vector3 forceValue)
	{
		AddForce(forceValue.x,forceValue.y,forceValue.z);
	}
	
	public void AddForce(float fx,float fy,float fz)
	{
		force+=new Vector3(fx,fy,fz);
	}
	
	public void SetDecrease(float dx,float dy,float dz)
	{
		// Stored as absolute values because they serve as the MoveTowards step, and a negative
		// step would move away from zero.
		decrease=new Vector3(Mathf.Abs(dx),Mathf.Abs(dy),Mathf.Abs(dz));
	}
	
	public void SetDecreaseForTime(float dx,float dy,float dz,float time)
	{
		// The current decrease is saved only when no temporary one is running, so overlapping
		// calls still restore the original. Each call restarts the timer.
		if(decreaseTempTimeCount<0)decreaseStamp=decrease;
		this.SetDecrease(dx,dy,dz);
		decreaseTempTime=time;
		decreaseTempTimeCount=0;
	}

	public void SetVelocity(Vector3 velocityValue)
	{
		velocity=velocityValue;
	}
	
	public Vector3 GetForce()
	{
		return this.force;
	}
	
	public Vector3 GetDecrease()
	{
		return this.decrease;
	}
	
	public Vector3 GetVelocity()
	{
		return this.velocity;
	}
	
	public bool IsOnGround()
	{
		return this.isOnGround;
	}
	
	public void ClearForceX()
	{
		force.x=0;
	}
	
	public void ClearForceY()
	{
		force.y=0;
	}
	
	public void ClearForceZ()
	{
		force.z=0;
	}
	
	public void ClearForce()
	{
		force=Vector3.zero;
	}
	
	public void ClearVelocityX()
	{
		velocity.x=0;
	}
	
	public void ClearVelocityY()
	{
		velocity.y=0;
	}
	
	public void ClearVelocityZ()
	{
		velocity.z=0;
	}
	
	public void ClearVelocity()
	{
		velocity=Vector3.zero;
	}
	
	public void ClearMagnet()
	{
		magnetCount=0;
	}
	
	
	
	
	
	
	private bool isOnGround;
	
	private void moveObject(Vector3 amount)
	{
		// Reset on every move, so the flag reflects only the latest move or collision callback.
		isOnGround=false;
		if(characterController!=null)
		{
			Vector3 realAmount;
			if(isWorldSpace || transform.parent==null){
				realAmount=amount;
			}else{
				// CharacterController.Move takes a world-space offset, so local amounts are
				// converted through the parent.
				realAmount=transform.parent.TransformVector(amount);
			}
			
			characterController.Move(realAmount);
			
			if(useGravity && characterController.isGrounded)
			{
				onGround();
			}
		}
		else
		{
			if(isWorldSpace || transform.parent==null){
				transform.position+=amount;
			}else{
				transform.localPosition+=amount;
			}
		}
	}
	
	void OnCollisionEnter(Collision target)
	{
		OnCollisionStay(target);
	}
	
	void OnCollisionStay(Collision target)
	{
		if(!useGravity)return;
		for(int i=0;i<target.contacts.Length;i++){
			// A contact whose normal is within 45 degrees of up counts as ground, so steeper
			// slopes and walls leave vertical velocity untouched.
			if (Vector3.Angle (target.contacts [i].normal, Vector3.up) <= 45f) {//Slope problem
				onGround();
				break;
			}
		}
	}
	
	private void onGround()
	{
		velocity.y=0;
		isOnGround=true;
	}
}
