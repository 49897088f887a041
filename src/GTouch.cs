/*
 * Defines a touch-sensitive area on a game object. The area is either a collider hit by a camera
 * ray, or a rectangle set by touchOrigin, touchSize and touchAlign that faces the camera. Each
 * LateUpdate recomputes the rectangle's screen corners and registers the component with
 * GTouchManager. In the manager's next Update, updateTouch receives the shared pointer list and
 * sends each pointer, by phase, to the press, drag or release handler. Those handlers track which
 * pointers belong to this area, set touchState and send the configured callback messages. A hit
 * can be vetoed by a blocking area nearer the camera and, with crossParent, by the nearest
 * ancestor GTouch.
 */
using System.Collections;

using UnityEngine;

[AddComponentMenu("GDK/GTouch")]
public class GTouch : MonoBehaviour {
	
	/// <summary>
	/// Values of touchState read through getState. CLICK is parked in touchStateTemp and only
	/// becomes touchState on a later frame in which no handler reports an event.
	/// </summary>
	public const int TOUCH_NONE = 0;
	public const int TOUCH_PRESS = 1;
	public const int TOUCH_DRAG = 2;
	public const int TOUCH_RELEASE = 3;
	public const int TOUCH_CLICK = 4;	
	public const int TOUCH_ENTER = 5;
	public const int TOUCH_EXIT = 6;
	
	/// <summary>
	/// Chooses which point of the rectangle touchOrigin marks; TopLeft makes it the upper-left
	/// corner, MidCenter the middle.
	/// </summary>
	public enum Align { TopLeft, TopCenter, TopRight, MidLeft, MidCenter, MidRight, BotLeft, BotCenter, BotRight }

	public Camera useCamera;
	public Align touchAlign = Align.MidCenter;
	/// <summary>
	/// When set, this area joins the manager's block list each frame, and its own hit test fails
	/// where a blocking area nearer the camera also covers the point.
	/// </summary>
	public bool blockDetect;
	/// <summary>
	/// When set, a point must also lie inside the nearest ancestor GTouch's area, and that
	/// ancestor's own ancestors in turn.
	/// </summary>
	public bool crossParent;
	public bool useCollider;
	/// <summary>
	/// If left empty, getCollider fills it from this object's Collider on first use.
	/// </summary>
	public Collider touchCollider;
	/// <summary>
	/// Offset from transform.position along the camera's right and up axes, scaled by lossyScale in
	/// updateRange.
	/// </summary>
	public Vector2 touchOrigin;
	public Vector2 touchSize;
	public GameObject callBackTarget;
	
	/// <summary>
	/// World-space corners written by updateRange and drawn as gizmos.
	/// </summary>
	private Vector3 leftTop;
	private Vector3 rightTop;
	private Vector3 rightBottom;
	private Vector3 leftBottom;
	/// <summary>
	/// Screen-space corners that form the polygon tested by isInRange.
	/// </summary>
	private Vector2 sLeftTop;
	private Vector2 sRightTop;
	private Vector2 sRightBottom;
	private Vector2 sLeftBottom;
	private Vector2 positionInScreen;
	private Vector2 touchSizeInScreen;
	
	/* state */
	private int touchState;
	/// <summary>
	/// Holds a pending CLICK until updateTouch promotes it.
	/// </summary>
	private int touchStateTemp;
	/// <summary>
	/// Pointers currently counted as inside this area. They are the manager's shared Pointer
	/// objects, and Contains and Remove compare them by reference.
	/// </summary>
	private ArrayList pointerList;
	
	/* callback */
	public string callBackOnPress = string.Empty;
	/// <summary>
	/// Each callback field names a method sent with SendMessage to callBackTarget, with this
	/// component as the argument; an empty name disables that callback.
	/// </summary>
	public string callBackOnDrag = string.Empty;
	public string callBackOnRelease = string.Empty;
	public string callBackOnClick = string.Empty;
	public string callBackOnEnter = string.Empty;
	public string callBackOnExit = string.Empty;

	/* internal */
	private float pressTimeCount = -1;
	/// <summary>
	/// Distance from the camera ray's origin to the area's origin; a smaller value wins when
	/// blocking areas overlap.
	/// </summary>
	private float cameraDistance;
	/// <summary>
	/// Reused four-point buffer, so hit tests do not allocate.
	/// </summary>
	private Vector2[] screenPointsTemp;
	
	/// <summary>
	/// Screen-space pointer record; oldX and oldY hold the previous frame's position.
	/// </summary>
	public class Pointer
	{
		public TouchPhase phase;
		public int id;
		public float x;
		public float y;
		public float oldX;
		public float oldY;
	}

	public int getState()
	{
		return touchState;
	}
	
	/// <summary>
	/// Returns -1 when no press is active; otherwise seconds since the press, advanced by the
	/// manager's real-time timeDelta.
	/// </summary>
	public float getTimeSincePressed()
	{
		return pressTimeCount;
	}
	
	public int getPointerCount()
	{
		return pointerList.Count;
	}
	
	/// <summary>
	/// An index at or past the end returns -1 instead of throwing.
	/// </summary>
	public int getPointerID(int index = 0)
	{
		if(index >= pointerList.Count)
		{
			return -1;
		}
		
		Pointer pointer = pointerList[index] as Pointer;
		return pointer.id;
	}
	
	public Vector3 getPointerInWorld(int index = 0)
	{
		if(index >= pointerList.Count)
		{
			return Vector3.zero;
		}
		
		Pointer pointer = pointerList[index] as Pointer;
		// Uses the camera-to-object distance as the depth, so the point is unprojected roughly at
		// the object's distance from the camera.
		return useCamera.ScreenToWorldPoint(new Vector3(pointer.x, pointer.y, Vector3.Distance(useCamera.transform.position, transform.position)));
	}
	
	public Vector3 getOldPointerInWorld(int index = 0)
	{
		if(index >= pointerList.Count)
		{
			return Vector3.zero;
		}
		
		Pointer pointer = pointerList[index] as Pointer;
		return useCamera.ScreenToWorldPoint(new Vector3(pointer.oldX, pointer.oldY, Vector3.Distance(useCamera.transform.position, transform.position)));
	}
	
	public Vector3 getPointerInWorldWithID(int id)
	{
		for(int i = 0; i < pointerList.Count; i++)
		{
			Pointer pointer = pointerList[i] as Pointer;
			if(pointer.id == id)
			{
				// Offsets transform.position by the difference between two camera-ray origins: the
				// pointer's and the area's screen origin. For an orthographic camera this is a
				// shift parallel to the screen.
				Ray checkRay = useCamera.ScreenPointToRay(new Vector3(positionInScreen.x, positionInScreen.y, 0));
				Ray iRay = useCamera.ScreenPointToRay(new Vector3(pointer.x, pointer.y, 0));
				return transform.position + (iRay.origin - checkRay.origin);
			}
		}
		
		return Vector3.zero;
	}
	
	public Vector3 getOldPointerInWorldWithID(int id)
	{
		for(int i = 0; i < pointerList.Count; i++)
		{
			Pointer pointer = pointerList[i] as Pointer;
			if(pointer.id == id)
			{
				Ray checkRay = useCamera.ScreenPointToRay(new Vector3(positionInScreen.x, positionInScreen.y, 0));
				Ray iRay = useCamera.ScreenPointToRay(new Vector3(pointer.oldX, pointer.oldY, 0));
				return transform.position + (iRay.origin - checkRay.origin);
			}
		}
		
		return Vector3.zero;
	}
	
	public Vector3 getPointerInLocal(int index = 0)
	{
		// These local variants transform the world result, so an out-of-range index gives the
		// local image of world zero, not zero.
		return transform.InverseTransformPoint(getPointerInWorld(index));
	}
	
	public Vector3 getOldPointerInLocal(int index = 0)
	{
		return transform.InverseTransformPoint(getOldPointerInWorld(index));
	}
	
	public Vector3 getPointerInLocalWithID(int id)
	{
		return transform.InverseTransformPoint(getPointerInWorldWithID(id));
	}
	
	public Vector3 getOldPointerInLocalWithID(int id)
	{
		return transform.InverseTransformPoint(getOldPointerInWorldWithID(id));
	}
	
	public Vector2 getPointerInScreen(int index = 0)
	{
		if(index >= pointerList.Count)
		{
			return Vector2.zero;
		}
		
		Pointer pointer = pointerList[index] as Pointer;
		return new Vector2(pointer.x, pointer.y);
	}
	
	public Vector2 getPointerInScreenWithID(int id)
	{
		for(int i = 0; i < pointerList.Count; i++)
		{
			Pointer pointer = pointerList[i] as Pointer;
			if(pointer.id == id)
			{
				return new Vector2(pointer.x, pointer.y);
			}
		}
		
		return Vector2.zero;
	}
	
	public Vector2 getPositionInScreen()
	{
		if(useCollider)
		{
			// Collider mode projects the transform on every call, because updateRange skips the
			// screen-space work in that mode.
			return useCamera.WorldToScreenPoint(transform.position);
		}
		else
		{
			return positionInScreen;
		}
	}
	
	public Vector2 getTouchSizeInScreen()
	{
		if(useCollider)
		{
			return Vector2.zero;
		}
		else
		{
			return touchSizeInScreen;
		}
	}
	
	/// <summary>
	/// Returns the area in local units. Example for MidCenter: origin (0,0) and size (4,2) give
	/// Rect(-2,-1,4,2).
	/// </summary>
	public Rect getTouchRange()
	{
		if(useCollider && touchCollider != null)
		{
			/* 碰撞体需要特殊处理 因为碰撞体的局部坐标实际上是偏移了半个Bounds的 */
			Vector3 bMin = transform.InverseTransformPoint(touchCollider.bounds.min);

			//如果localScale为0则size值设为0
			return new Rect(bMin.x, bMin.y, (transform.lossyScale.x == 0)? 0 : touchCollider.bounds.size.x / transform.lossyScale.x, (transform.lossyScale.y == 0)? 0 : touchCollider.bounds.size.y / transform.lossyScale.y); 
		}
		
		// The rectangle path offsets the origin by the alignment; for example, Top cases subtract
		// the full height so the origin becomes the top edge.
		Vector2 originTemp = new Vector2(touchOrigin.x, touchOrigin.y);
		Vector2 sizeTemp = new Vector2(touchSize.x, touchSize.y);
		
		switch(touchAlign)
		{
		case Align.TopLeft:
			return new Rect(originTemp.x - (sizeTemp.x * 0), originTemp.y - (sizeTemp.y * 1), sizeTemp.x, sizeTemp.y);
			
		case Align.TopCenter:
			return new Rect(originTemp.x - (sizeTemp.x * 0.5f), originTemp.y - (sizeTemp.y * 1), sizeTemp.x, sizeTemp.y);
			
		case Align.TopRight:
			return new Rect(originTemp.x - (sizeTemp.x * 1), originTemp.y - (sizeTemp.y * 1), sizeTemp.x, sizeTemp.y);
			
		case Align.MidLeft:
			return new Rect(originTemp.x - (sizeTemp.x * 0), originTemp.y - (sizeTemp.y * 0.5f), sizeTemp.x, sizeTemp.y);
			
		case Align.MidCenter:
			return new Rect(originTemp.x - (sizeTemp.x * 0.5f), originTemp.y - (sizeTemp.y * 0.5f), sizeTemp.x, sizeTemp.y);
			
		case Align.MidRight:
			return new Rect(originTemp.x - (sizeTemp.x * 1), originTemp.y - (sizeTemp.y * 0.5f), sizeTemp.x, sizeTemp.y);
			
		case Align.BotLeft:
			return new Rect(originTemp.x - (sizeTemp.x * 0), originTemp.y - (sizeTemp.y * 0), sizeTemp.x, sizeTemp.y);
			
		case Align.BotCenter:
			return new Rect(originTemp.x - (sizeTemp.x * 0.5f), originTemp.y - (sizeTemp.y * 0), sizeTemp.x, sizeTemp.y);
			
		case Align.BotRight:
			return new Rect(originTemp.x - (sizeTemp.x * 1), originTemp.y - (sizeTemp.y * 0.0f), sizeTemp.x, sizeTemp.y);
		}
		
		// Only reached if touchAlign holds a value outside the enum.
		return new Rect(0, 0, 0, 0);
	}
	
	/// <summary>
	/// Takes twice orthographicSize as the visible world height. Returns 0 without a camera.
	/// </summary>
	public float WorldPixelToCM(float worldPixels)
	{
		if(useCamera == null)
		{
			return 0;
		}
		
		return WorldPixelToCM(worldPixels, useCamera.orthographicSize * 2);
	}
	
	public static float WorldPixelToCM(float worldPixels, float worldHeight)
	{
		if(worldHeight == 0)
		{
			return 0;
		}
		// Example: 1 world unit with a world height of 10 and Screen.height 800 gives 80 screen
		// pixels, which is 1.27 cm at 160 dpi.
		return ScreenPixelToCM(worldPixels * Screen.height / worldHeight);
	}
	
	public float CMToWorldPixel(float cm)
	{
		if(useCamera == null)
		{
			return 0;
		}
		
		return CMToWorldPixel(cm, useCamera.orthographicSize * 2);
	}
	
	public static float CMToWorldPixel(float cm, float worldHeight)
	{
		// Inverse of WorldPixelToCM; here Screen.height is the divisor.
		return CMToScreenPixel(cm) * worldHeight / Screen.height;
	}
	
	public static float ScreenPixelToCM(float screenPixels)
	{
		float dpi = Screen.dpi;
		// Screen.dpi reports 0 when the platform cannot tell, so 160 is used instead.
		if(dpi == 0)
		{
			dpi = 160;
		}
		return screenPixels / dpi * 2.54f;
	}
	
	public static float CMToScreenPixel(float cm)
	{
		float dpi = Screen.dpi;
		if(dpi == 0)
		{
			dpi = 160;
		}
		return cm / 2.54f * dpi;
	}
	
	/// <summary>
	/// Caches the looked-up collider in touchCollider, so later calls skip GetComponent.
	/// </summary>
	private Collider getCollider()
	{
		if(touchCollider == null)
		{
			touchCollider = GetComponent<Collider>();
		}
		return touchCollider;
	}
	
	/// <summary>
	/// Subclasses that override this must call the base method, or pointerList stays null.
	/// </summary>
	protected virtual void Awake()
	{
		touchState = TOUCH_NONE;
		touchStateTemp = TOUCH_NONE;
		pointerList = new ArrayList();
	}
	
	/// <summary>
	/// Enabling and disabling reset the state but leave pointerList as it is.
	/// </summary>
	private void OnEnable()
	{
		touchState = TOUCH_NONE;
		touchStateTemp = TOUCH_NONE;
	}
	
	private void OnDisable()
	{
		touchState = TOUCH_NONE;
		touchStateTemp = TOUCH_NONE;
	}
	
	/// <summary>
	/// The manager calls this once per frame for each active, enabled, registered area. It routes
	/// every shared pointer to a handler and then settles touchState.
	/// </summary>
	public void updateTouch(ArrayList allPointerList)
	{
		// The timer runs only while a press is active; -1 means none.
		if(pressTimeCount >= 0)
		{
			pressTimeCount += GTouchManager.manager().timeDelta;
		}
		
		bool eventCapture = false;
		
		/* 处理pointerList 当数量为0的时候清空 (确保状态全部采集完成) */
		if(allPointerList.Count == 0 && pointerList.Count != 0)
		{
			// Pointers are dropped here only once the shared list is empty, after every finger has
			// lifted.
			pointerList.Clear();
		}
		
		for(int i = 0; i < allPointerList.Count; i++)
		{
			Pointer iPointer = allPointerList[i] as Pointer;
			switch(iPointer.phase)
			{
			case TouchPhase.Began:
				// The handler comes before the || so it runs for every pointer, even after an
				// earlier one captured an event.
				eventCapture = pointerPressed(iPointer) || eventCapture;
				break;
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				eventCapture = pointerDragged(iPointer) || eventCapture;
				break;
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				eventCapture = pointerReleased(iPointer) || eventCapture;
				break;
			}
		}
		
		// A frame with no captured event shows the pending CLICK if there is one, and otherwise
		// clears the state and the timer. As a result PRESS, RELEASE, ENTER and EXIT each last one
		// frame.
		if(eventCapture == false)
		{
			if(touchStateTemp != TOUCH_NONE)
			{
				touchState = touchStateTemp;
				touchStateTemp = TOUCH_NONE;
			}
			else
			{
				touchState = TOUCH_NONE;
				pressTimeCount = -1;
			}
		}
		
		// Subclass hook, called after touchState is final for this frame.
		updateTouch();
	}
	
	protected virtual void updateTouch()
	{
		
	}
	
	/// <summary>
	/// Registration is repeated every frame because the manager clears its list after each Update.
	/// The range is refreshed after movement code has run.
	/// </summary>
	protected virtual void LateUpdate()
	{
		updateRange();
		GTouchManager.manager().registerTouch(this);
	}
	
	/// <summary>
	/// Only the first pointer to land while the area is not already pressed or dragged raises PRESS
	/// and starts the timer. A pointer already in the list reports nothing.
	/// </summary>
	private bool pointerPressed(Pointer pointer)
	{
		bool eventCapture = false;
		
		if(isInRange(pointer.x, pointer.y))
		{
			if(!pointerList.Contains(pointer))
			{
				pointerList.Add(pointer);
			}
			else
			{
				return false;
			}
			
			if(touchState != TOUCH_PRESS && touchState != TOUCH_DRAG)
			{
				touchState = TOUCH_PRESS;
				eventCapture = true;
				pressTimeCount = 0;
				if(callBackTarget != null && callBackOnPress != string.Empty)
				{
					callBackTarget.SendMessage(callBackOnPress, this, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		
		return eventCapture;
	}
	
	/// <summary>
	/// A pointer inside the area sets DRAG and fires the drag callback every frame. One coming from
	/// outside is adopted and flagged ENTER first; the drag callback still follows.
	/// </summary>
	private bool pointerDragged(Pointer pointer)
	{
		bool eventCapture = false;
		
		if(isInRange(pointer.x, pointer.y))
		{
			touchState = TOUCH_DRAG;
			eventCapture = true;

			if(isOutRange(pointer.oldX, pointer.oldY) && !pointerList.Contains(pointer))
			{
				pointerList.Add(pointer);
				touchState = TOUCH_ENTER;

				if(callBackTarget != null && callBackOnEnter != string.Empty)
				{
					callBackTarget.SendMessage(callBackOnEnter, this, SendMessageOptions.DontRequireReceiver);
				}
			}

			if(callBackTarget != null && callBackOnDrag != string.Empty)
			{
				callBackTarget.SendMessage(callBackOnDrag, this, SendMessageOptions.DontRequireReceiver);
			}
		}
		else if(isInRange(pointer.oldX, pointer.oldY))
		{
			pointerList.Remove(pointer);
			touchState = TOUCH_EXIT;
			eventCapture = true;
			if(callBackTarget != null && callBackOnExit != string.Empty)
			{
				callBackTarget.SendMessage(callBackOnExit, this, SendMessageOptions.DontRequireReceiver);
			}
		}
		
		return eventCapture;
	}
	
	/// <summary>
	/// A release inside the area gives RELEASE, plus a pending CLICK when the press timer is
	/// running. The pointer is removed in every case.
	/// </summary>
	private bool pointerReleased(Pointer pointer)
	{
		bool eventCapture = false;
		
		if(isInRange(pointer.x, pointer.y))
		{
			touchState = TOUCH_RELEASE;
			eventCapture = true;
			if(callBackTarget != null && callBackOnRelease != string.Empty)
			{
				callBackTarget.SendMessage(callBackOnRelease, this, SendMessageOptions.DontRequireReceiver);
			}
			
			if(pressTimeCount != -1)
			{
				touchStateTemp = TOUCH_CLICK;
				eventCapture = true;
				if(callBackTarget != null && callBackOnClick != string.Empty)
				{
					callBackTarget.SendMessage(callBackOnClick, this, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		
		pointerList.Remove(pointer);
		
		return eventCapture;
	}
	
	/// <summary>
	/// Passes the crossParent field as checkCross, so callers get both the blocking and parent
	/// checks by default.
	/// </summary>
	private bool isInRange(float x, float y, bool onlyArea = false)
	{
		return isInRange(x, y, onlyArea, crossParent);
	}
	
	/// <summary>
	/// onlyArea true skips the blocking check. Other areas use it when asking whether this one
	/// covers a point, which keeps blockers from querying each other in turn.
	/// </summary>
	private bool isInRange(float x, float y, bool onlyArea, bool checkCross)
	{
		/* 如果不是区域检测 并且开启了阻碍检测 */
		if(onlyArea == false)
		{
			if(blockDetect)
			{
				/* 同区域下 如果存在有效触点 当前触点应当无效 */
				ArrayList layerBlockList = GTouchManager.manager().layerBlockList;
				foreach(GTouch iTouch in layerBlockList)
				{
					if(iTouch == this)
					{
						continue;
					}
					
					// Only strictly nearer blockers veto; one at the same distance does not.
					if(iTouch.cameraDistance < cameraDistance && iTouch.isInRange(x, y, true))
					{
						return false;
					}
				}
			}
		}
		
		/* 如果开启父级检测 依次寻找父级相交范围 */
		if(checkCross == true)
		{
			GTouch parent = null;
			for(Transform temp = transform.parent; temp != null; temp = temp.parent)
			{
				// The search stops at the first ancestor that has a GTouch.
				parent = temp.GetComponent<GTouch>();
				if(parent != null)
				{
					break;
				}
			}
			
			/* 如果找到有效父级 并且在父级范围外 */
			if(parent != null && !parent.isInRange(x, y, true, true))
			{
				// The parent is tested with onlyArea and checkCross both true, so blockers are
				// ignored but the whole ancestor chain must contain the point.
				return false;
			}
		}
		
		if(useCollider)
		{
			if(getCollider() == null)
			{
				return false;
			}
			
			// Collider.Raycast tests only this collider, so other objects in the scene cannot
			// occlude it; the ray reaches as far as the far clip plane.
			Ray ray = useCamera.ScreenPointToRay(new Vector3(x, y));
			RaycastHit hitInfo;
			if(getCollider().Raycast(ray, out hitInfo, useCamera.farClipPlane) == true)
			{
				return true;
			}
		}
		else
		{
			// A zero width or height means no area.
			if(touchSize.x == 0 || touchSize.y == 0)
			{
				return false;
			}
			
			/* 射线检测 已知4点 判断射线是否经过这个区域 */
			if(screenPointsTemp == null)
			{
				screenPointsTemp = new Vector2[4];
			}
			screenPointsTemp[0] = sLeftTop;
			screenPointsTemp[1] = sRightTop;
			screenPointsTemp[2] = sRightBottom;
			screenPointsTemp[3] = sLeftBottom;
			
			Vector2[] pts = screenPointsTemp;
			
			bool bResult = false;
			int bPoints = pts.Length;
			for(int i = 0, j = bPoints - 1; i < bPoints; j = i++)
			{
			    // Even-odd crossing test. A rightward ray from the point flips the result at each
			    // edge it crosses. Example: square (0,10),(10,10),(10,0),(0,0) with point (5,5)
			    // crosses only the edge at x=10, so it is inside. Straddling edges have distinct y
			    // values, so the division is never by zero.
			    if(((pts[i].y > y) != (pts[j].y > y)) && (x < (pts[j].x - pts[i].x) * (y - pts[i].y) / (pts[j].y - pts[i].y) + pts[i].x))
			    {
			        bResult = !bResult;
				}
			}
	
			return bResult;
		}
		
		return false;
	}
	
	/// <summary>
	/// Includes the blocking and parent vetoes, so a covered point counts as outside.
	/// </summary>
	private bool isOutRange(float x, float y)
	{
		return !isInRange(x, y);
	}
	
	/// <summary>
	/// The camera falls back in order: the assigned camera, Camera.main, then the first
	/// orthographic camera. Without any, nothing is recomputed.
	/// </summary>
	private void updateRange()
	{
		if(useCamera == null)
		{
			useCamera = Camera.main;
		}
		
		/* 如果找不到主相机 找到2D相机 */
		if(useCamera == null)
		{
			foreach(Camera iCamera in Camera.allCameras)
			{
				if(iCamera.orthographic)
				{
					useCamera = iCamera;
					break;
				}
			}
		}
		
		if(useCamera == null)
		{
			return;
		}
		
		/* 计算 */
		if(useCollider)
		{
			return;
		}
		
		Transform camTransform = useCamera.transform;
		// Axes come from the camera, so the rectangle always faces it whatever the object's
		// rotation. Example: touchOrigin.x 1 with lossyScale.x 2 puts the origin 2 units along
		// camera right.
		Vector3 originInWorld = transform.position + (camTransform.right * touchOrigin.x * transform.lossyScale.x) + (camTransform.up * touchOrigin.y * transform.lossyScale.y);
		Vector3 sizeDirRight = camTransform.right * touchSize.x * transform.lossyScale.x;
		Vector3 sizeDirUp = camTransform.up * touchSize.y * transform.lossyScale.y;
		
		/* 世界坐标描点 */
		switch(touchAlign)
		{
		// Each case places the four corners around the origin to match the alignment; in TopLeft
		// the origin itself is the left-top corner.
		case Align.TopLeft:
			leftTop = originInWorld - sizeDirRight * 0 + sizeDirUp * 0;
			rightTop = originInWorld + sizeDirRight * 1 + sizeDirUp * 0;
			rightBottom = originInWorld + sizeDirRight * 1 - sizeDirUp * 1;
			leftBottom = originInWorld - sizeDirRight * 0 - sizeDirUp * 1;
			break;
			
		case Align.TopCenter:
			leftTop = originInWorld - sizeDirRight * 0.5f + sizeDirUp * 0;
			rightTop = originInWorld + sizeDirRight * 0.5f + sizeDirUp * 0;
			rightBottom = originInWorld + sizeDirRight * 0.5f - sizeDirUp * 1;
			leftBottom = originInWorld - sizeDirRight * 0.5f - sizeDirUp * 1;
			break;
			
		case Align.TopRight:
			leftTop = originInWorld - sizeDirRight * 1 + sizeDirUp * 0;
			rightTop = originInWorld + sizeDirRight * 0 + sizeDirUp * 0;
			rightBottom = originInWorld + sizeDirRight * 0 - sizeDirUp * 1;
			leftBottom = originInWorld - sizeDirRight * 1 - sizeDirUp * 1;
			break;
			
		case Align.MidLeft:
			leftTop = originInWorld - sizeDirRight * 0 + sizeDirUp * 0.5f;
			rightTop = originInWorld + sizeDirRight * 1 + sizeDirUp * 0.5f;
			rightBottom = originInWorld + sizeDirRight * 1 - sizeDirUp * 0.5f;
			leftBottom = originInWorld - sizeDirRight * 0 - sizeDirUp * 0.5f;
			break;
			
		case Align.MidCenter:
			leftTop = originInWorld - sizeDirRight * 0.5f + sizeDirUp * 0.5f;
			rightTop = originInWorld + sizeDirRight * 0.5f + sizeDirUp * 0.5f;
			rightBottom = originInWorld + sizeDirRight * 0.5f - sizeDirUp * 0.5f;
			leftBottom = originInWorld - sizeDirRight * 0.5f - sizeDirUp * 0.5f;
			break;
			
		case Align.MidRight:
			leftTop = originInWorld - sizeDirRight * 1 + sizeDirUp * 0.5f;
			rightTop = originInWorld + sizeDirRight * 0 + sizeDirUp * 0.5f;
			rightBottom = originInWorld + sizeDirRight * 0 - sizeDirUp * 0.5f;
			leftBottom = originInWorld - sizeDirRight * 1 - sizeDirUp * 0.5f;
			break;
			
		case Align.BotLeft:
			leftTop = originInWorld - sizeDirRight * 0 + sizeDirUp * 1;
			rightTop = originInWorld + sizeDirRight * 1 + sizeDirUp * 1;
			rightBottom = originInWorld + sizeDirRight * 1 - sizeDirUp * 0;
			leftBottom = originInWorld - sizeDirRight * 0 - sizeDirUp * 0;
			break;
			
		case Align.BotCenter:
			leftTop = originInWorld - sizeDirRight * 0.5f + sizeDirUp * 1;
			rightTop = originInWorld + sizeDirRight * 0.5f + sizeDirUp * 1;
			rightBottom = originInWorld + sizeDirRight * 0.5f - sizeDirUp * 0;
			leftBottom = originInWorld - sizeDirRight * 0.5f - sizeDirUp * 0;
			break;
			
		case Align.BotRight:
			leftTop = originInWorld - sizeDirRight * 1 + sizeDirUp * 1;
			rightTop = originInWorld + sizeDirRight * 0 + sizeDirUp * 1;
			rightBottom = originInWorld + sizeDirRight * 0 - sizeDirUp * 0;
			leftBottom = originInWorld - sizeDirRight * 1 - sizeDirUp * 0;
			break;
		}
		
		/* 转换到屏幕坐标 */
		positionInScreen = useCamera.WorldToScreenPoint(originInWorld);
		// WorldToScreenPoint returns a Vector3; its depth is dropped when stored into Vector2
		// fields.
		sLeftTop = useCamera.WorldToScreenPoint(leftTop);
		sRightTop = useCamera.WorldToScreenPoint(rightTop);
		sRightBottom = useCamera.WorldToScreenPoint(rightBottom);
		sLeftBottom = useCamera.WorldToScreenPoint(leftBottom);
		// Width and height come from opposite corners, in screen pixels.
		touchSizeInScreen = new Vector2(sRightBottom.x - sLeftTop.x, sRightTop.y - sLeftBottom.y);
		
		/* 记录三维位置 用于判断遮挡关系 */
		Ray checkRay = useCamera.ScreenPointToRay(positionInScreen);
		// Stores the depth that blocking areas compare.
		cameraDistance = Vector3.Distance(checkRay.origin, originInWorld);
	}
	
	/// <summary>
	/// Collider areas draw nothing here. In edit mode LateUpdate does not run, so the range is
	/// recomputed before drawing.
	/// </summary>
	protected virtual void OnDrawGizmosSelected()
	{
		if(useCollider)
		{
			return;
		}
		
		if(Application.isPlaying == false)
		{
			updateRange();
		}
		
		Gizmos.color = Color.red;
		Gizmos.DrawLine(leftTop, rightTop);
		Gizmos.DrawLine(rightTop, rightBottom);
		Gizmos.DrawLine(rightBottom, leftBottom);
		Gizmos.DrawLine(leftBottom, leftTop);
	}
	
	/// <summary>
	/// Must be called from OnGUI. GUI space grows downward, so y is flipped with pixelHeight before
	/// four 1-pixel lines are drawn with the manager's white texture tinted red.
	/// </summary>
	public void drawDebugOnGUI()
	{
		GUI.color = Color.red;
		float width = sRightTop.x - sLeftTop.x;
		float height = sLeftTop.y - sLeftBottom.y;
		Vector2 originPoint = new Vector2(sLeftTop.x, useCamera.pixelHeight - sLeftTop.y);
		Vector2 sizePoint = new Vector2(sRightBottom.x, useCamera.pixelHeight - sRightBottom.y);
		Texture2D tex2d = GTouchManager.manager().getColorTexture();
		GUI.DrawTexture(new Rect(originPoint.x, originPoint.y, width, 1), tex2d);
		GUI.DrawTexture(new Rect(originPoint.x, sizePoint.y, width, 1), tex2d);
		GUI.DrawTexture(new Rect(originPoint.x, originPoint.y, 1, height), tex2d);
		GUI.DrawTexture(new Rect(sizePoint.x, originPoint.y, 1, height), tex2d);
	}
}
