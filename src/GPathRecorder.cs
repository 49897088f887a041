using UnityEngine;
using System.Collections;

public class GPathRecorder : MonoBehaviour {

	/// <summary>
	/// path point list
	/// </summary>
	private ArrayList pathPointList;

	/// <summary>
	/// path angle list
	/// </summary>
	private ArrayList pathAngleList;

	/// <summary>
	/// my transform
	/// </summary>
	private Transform myTransform;

	/// <summary>
	/// The accuracy of the record(meter). It defines the point to which the distance of the previous point is measured.
	/// </summary>

	public float pathAccuracyLength = 0.1f;

	/// <summary>
	/// is record path?
	/// </summary>
	private bool isRecordPath;

	// Use this for initialization
	void Start () {
		// Start must run before startRecordPath is called, because the lists created here are not
		// created anywhere else.
		this.myTransform = this.transform;
		this.isRecordPath = false;
		this.pathPointList = new ArrayList(); // list
		this.pathAngleList = new ArrayList(); // list
	}
	
	// Update is called once per frame
	void Update () {
	
		if(this.isRecordPath){
			// Recording is only switched on by startRecordPath, which first adds a point and an
			// angle, so both lists are never empty here.
			Vector3 lastPoint = (Vector3)this.pathPointList[this.pathPointList.Count-1];
			float distanceWithLastPoint = Vector3.Distance( lastPoint , this.myTransform.position );
			// A zero or negative accuracy stops new points from being added, and the path then
			// runs straight from the start point to the current position.
			if( pathAccuracyLength > 0  && distanceWithLastPoint >= pathAccuracyLength){
				// The new point sits exactly pathAccuracyLength from the last one, toward the
				// current position. At most one point is added per frame, so fast movement leaves
				// the points behind. With accuracy 0.1, a last point at 0 and a position at 0.35,
				// the next frames add 0.1, 0.2 and 0.3.
				this.pathPointList.Add( Vector3.MoveTowards( lastPoint , this.myTransform.position , this.pathAccuracyLength ) );

				// add angle
				Vector3 preAngle = (Vector3)this.pathAngleList[this.pathAngleList.Count-1];
				// This is the share of the gap that the new point covers, e.g. 0.1 / 0.35 ≈ 0.286.
				// The angle is blended by that amount, and LerpAngle takes the shorter way around
				// 360.
				float t = distanceWithLastPoint == 0 ? 0 : this.pathAccuracyLength / distanceWithLastPoint;
				this.pathAngleList.Add( new Vector3(
					Mathf.LerpAngle( preAngle.x , this.myTransform.eulerAngles.x , t ) ,
		            Mathf.LerpAngle( preAngle.y , this.myTransform.eulerAngles.y , t ) ,
					Mathf.LerpAngle( preAngle.z , this.myTransform.eulerAngles.z , t ) ) );
			}
		}
	
	}

	/// <summary>
	/// Starts the record path.
	/// </summary>
	public void startRecordPath(){
		// Clearing first makes every recording begin at the current position.
		this.endRecordAndClearPath();
		this.isRecordPath = true;
		this.pathPointList.Add( this.myTransform.position );
		this.pathAngleList.Add( this.myTransform.eulerAngles );
	}

	/// <summary>
	/// Ends the record and clear path.
	/// </summary>
	public void endRecordAndClearPath(){
		this.isRecordPath = false;
		this.pathPointList.Clear();
		this.pathAngleList.Clear();
	}

	/// <summary>
	/// Gets the lerp point.
	/// </summary>
	/// <returns>The lerp point.</returns>
	/// <param name="t">The normalized t value ( 0.0 ~ 1.0 )</param>
	public Vector3 getLerpPoint( float t ){
		if(this.pathPointList.Count <= 0){
			return Vector3.zero;
		}
		if( t < 0)
			t = 0;
		else if(t > 1)
			t = 1;

		// calcu move distance
		float moveDistance = 0;
		// The total length includes a live last segment that runs from the last recorded point to
		// the current position, so it changes as the object moves.
		for(int i=0; i<this.pathPointList.Count; i++){
			if(i+1 >= this.pathPointList.Count)
				moveDistance += Vector3.Distance( (Vector3)this.pathPointList[i] , this.myTransform.position );
			else
				moveDistance += Vector3.Distance( (Vector3)this.pathPointList[i] , (Vector3)this.pathPointList[i+1]);
		}

		// move towards
		return getMoveTowardsPoint( (float)moveDistance * t );
	}

	/// <summary>
	/// Gets the move towards point.
	/// </summary>
	/// <returns>The move towards point.</returns>
	/// <param name="distance">Move distance.</param>
	public Vector3 getMoveTowardsPoint( float distance ){
		if(this.pathPointList.Count <= 0){
			return Vector3.zero;
		}

		if( distance < 0)
			distance = 0;
		
		for(int i=0; i<this.pathPointList.Count; i++){

			Vector3 sourcePoint = (Vector3)this.pathPointList[i];
			Vector3 targetPoint;
			// The final segment always ends at the current position.
			if(i+1 >= this.pathPointList.Count)
				targetPoint = this.myTransform.position;
			else
				targetPoint = (Vector3)this.pathPointList[i+1];

			float intervalDistance = Vector3.Distance( sourcePoint , targetPoint );
			if(distance <= intervalDistance){
				return Vector3.MoveTowards( sourcePoint , targetPoint , distance );
			}
			distance -= intervalDistance;
		}

		// A distance longer than the whole path returns the current position.
		return this.myTransform.position;
	}

	/// <summary>
	/// Gets the lerp angle. ( Recommended )
	/// </summary>
	public Vector3 getLerpAngle( float t ){
		if(this.pathAngleList.Count <= 0){
			return Vector3.zero;
		}
		if( t < 0)
			t = 0;
		else if(t > 1)
			t = 1;
		
		// calcu move distance
		float moveDistance = 0;
		for(int i=0; i<this.pathPointList.Count; i++){
			if(i+1 >= this.pathPointList.Count)
				moveDistance += Vector3.Distance( (Vector3)this.pathPointList[i] , this.myTransform.position );
			else
				moveDistance += Vector3.Distance( (Vector3)this.pathPointList[i] , (Vector3)this.pathPointList[i+1]);
		}
		
		// move towards
		return this.getMoveTowardsAngle( (float)moveDistance * t );
	}

	/// <summary>
	/// Gets the move towards angle. ( Not Recommended )
	/// </summary>
	/// <returns>The move towards angle.</returns>
	/// <param name="distance">Move distance.</param>
	public Vector3 getMoveTowardsAngle( float distance ){
		if(this.pathAngleList.Count <= 0){
			return Vector3.zero;
		}
		
		if( distance < 0)
			distance = 0;
		
		for(int i=0; i<this.pathPointList.Count; i++){
			
			Vector3 sourcePoint = (Vector3)this.pathPointList[i];
			Vector3 targetPoint;
			if(i+1 >= this.pathPointList.Count)
				targetPoint = this.myTransform.position;
			else
				targetPoint = (Vector3)this.pathPointList[i+1];

			
			float intervalDistance = Vector3.Distance( sourcePoint , targetPoint );

			if(distance <= intervalDistance){
				// Angle i belongs to point i, because both are always added together.
				sourcePoint = (Vector3)this.pathAngleList[i];
				if(i+1 >= this.pathAngleList.Count)
					targetPoint = this.myTransform.eulerAngles;
				else
					targetPoint = (Vector3)this.pathAngleList[i+1];
				
				// This is the fraction of this segment covered, e.g. 0.3 along a 1.2 segment gives
				// 0.25.
				float t = intervalDistance == 0 ? 0 : distance / intervalDistance;
				return new Vector3(
					Mathf.LerpAngle( sourcePoint.x , targetPoint.x , t ) ,
					Mathf.LerpAngle( sourcePoint.y , targetPoint.y , t ) ,
					Mathf.LerpAngle( sourcePoint.z , targetPoint.z , t ) );
			}
			distance -= intervalDistance;
		}
		
		return this.myTransform.eulerAngles;
	}
}
