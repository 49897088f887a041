/*
 * Singleton driver that turns platform input into shared Pointer records and feeds them to
 * registered GTouch areas once per frame. On Android, iPhone and WP8 it mirrors Input touches by
 * fingerId and pools the records of lifted fingers. Elsewhere it simulates one pointer with id 0
 * from the left mouse button. Each Update builds the blocking list, calls updateTouch on every
 * active and enabled area, then clears both lists. Areas must therefore re-register each frame,
 * which GTouch does in LateUpdate.
 */
using System.Collections;
using UnityEngine;

public class GTouchManager : MonoBehaviour {

	/// <summary>
	/// Created on demand by manager().
	/// </summary>
	static GTouchManager _manager;
	/// <summary>
	/// Real seconds between Update calls, unaffected by Time.timeScale; GTouch uses it for press
	/// duration.
	/// </summary>
	[HideInInspector]
	public float timeDelta;
	/// <summary>
	/// Filled and cleared within each Update; GTouch.isInRange reads it while updateTouch runs.
	/// </summary>
	[HideInInspector]
	public ArrayList layerBlockList;
	/// <summary>
	/// GTouch instances hold references to these same records, so updating one in place is visible
	/// to all of them.
	/// </summary>
	[HideInInspector]
	public ArrayList allPointerList;

	private ArrayList pointerPool;
	private ArrayList allTouchList;
	private float timeStamp;
	private Texture2D colorTexture;

	/// <summary>
	/// Unity's == null is also true for a destroyed component, so a destroyed manager is replaced
	/// by a new GameObject.
	/// </summary>
	public static GTouchManager manager()
	{
		if(_manager == null)
		{
			GameObject temp = new GameObject("GTouchManager");
			_manager = temp.AddComponent<GTouchManager>();
		}
		return _manager;
	}
	
	/// <summary>
	/// Builds a white 2x2 texture once; callers tint it through GUI.color.
	/// </summary>
	public Texture2D getColorTexture()
	{
		if(colorTexture == null)
		{
			colorTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
			for(int i = 0; i < colorTexture.width; i++)
			{
				for(int j = 0; j < colorTexture.height; j++)
				{
					colorTexture.SetPixel(i, j, Color.white);
				}
			}
			colorTexture.Apply();
		}
		
		return colorTexture;
	}
	
	/// <summary>
	/// Duplicate registrations within a frame are ignored.
	/// </summary>
	public void registerTouch(GTouch touch)
	{
		if(!allTouchList.Contains(touch))
		{
        		allTouchList.Add(touch);
        	}
	}
	
	void Awake()
	{
		layerBlockList = new ArrayList();
		allTouchList = new ArrayList();
		allPointerList = new ArrayList();
		pointerPool = new ArrayList();
		// Seeding the timestamp keeps the first timeDelta small.
		timeStamp = Time.realtimeSinceStartup;
	}
	
	void Update()
	{
		timeDelta = Time.realtimeSinceStartup - timeStamp;
		timeStamp = Time.realtimeSinceStartup;
		
		bool forceSimulateMode = false;
		if(Application.platform == RuntimePlatform.Android
			|| Application.platform == RuntimePlatform.IPhonePlayer
			|| Application.platform == RuntimePlatform.WP8Player
			|| forceSimulateMode == true)
		{
			/* 压榨回收 */
			for(int i = 0; i < allPointerList.Count; i++)
			{
				// Records whose fingerId no longer appears in Input are removed and pooled. The
				// i-- keeps the loop on the element that shifted into the removed slot.
				GTouch.Pointer iPointer = allPointerList[i] as GTouch.Pointer;
				bool isAlive = false;
				
				for(int j = 0; j < Input.touchCount; j++)
				{
					Touch touch = Input.GetTouch(j);
					if(touch.fingerId == iPointer.id)
					{
						isAlive = true;
						break;
					}
				}
				
				if(isAlive == false)
				{
					allPointerList.RemoveAt(i);
					recyclePointer(iPointer);
					i--;
				}
			}
			
			for(int i = 0; i < Input.touchCount; i++)
			{
				// A known finger updates its record in place. An unknown one gets a pooled record
				// whose old position equals its current one.
				Touch iTouch = Input.GetTouch(i);
				
				//遍历所有的pointer 判断是否有重复记录的注册
				bool isReg = false;
				for(int j = 0; j < allPointerList.Count; j++)
				{
					GTouch.Pointer jPointer = allPointerList[j] as GTouch.Pointer;
					if(jPointer.id == iTouch.fingerId)
					{
						jPointer.phase = iTouch.phase;
						if(iTouch.phase == TouchPhase.Began)
						{
							//发生点击的时候 初始化位置和上一帧位置让他们相同
							jPointer.x = iTouch.position.x;
							jPointer.y = iTouch.position.y;
							jPointer.oldX = jPointer.x;
							jPointer.oldY = jPointer.y;
						}
						else
						{
							//未发生点击的时候 记录前一帧位置保证数值正确(惯性滑屏会导致已抬起手指却保持相同的phase)
							jPointer.oldX = jPointer.x;
							jPointer.oldY = jPointer.y;
							jPointer.x = iTouch.position.x;
							jPointer.y = iTouch.position.y;
						}
						
						isReg = true;
						break;
					}
				}
				
				/* 发现未注册的临时数值 从池内拿出一个数值并记录 */
				if(isReg == false)
				{
					GTouch.Pointer item = getPointer();
					item.phase = iTouch.phase;
					item.id = iTouch.fingerId;
					item.x = iTouch.position.x;
					item.y = iTouch.position.y;
					item.oldX = item.x;
					item.oldY = item.y;
					
					allPointerList.Add(item);
				}
			}
		}
		else
		{
			/* 用于误差修正 上一帧是TouchPhase.Ended此帧为TouchPhase.Began */
			if(allPointerList.Count > 0)
			{
				// Only the first record is checked; last frame's Ended pointer is dropped so the
				// next press starts from an empty list.
				GTouch.Pointer tempPointer = allPointerList[0] as GTouch.Pointer;
				if(tempPointer.phase == TouchPhase.Ended)
				{
					allPointerList.Clear();
				}
			}
			
			if(Input.GetMouseButtonDown(0))
			{
				// Mouse pointers are newly allocated, not taken from the pool.
				GTouch.Pointer pointer = new GTouch.Pointer();
				pointer.phase = TouchPhase.Began;
				pointer.id = 0;
				pointer.x = Input.mousePosition.x;
				pointer.y = Input.mousePosition.y;
				pointer.oldX = pointer.x;
				pointer.oldY = pointer.y;
				allPointerList.Add(pointer);
			}
			else if(Input.GetMouseButton(0) && allPointerList.Count > 0)
			{
				/* 仅更新本地缓存数据 */
				GTouch.Pointer pointer = allPointerList[0] as GTouch.Pointer;
				pointer.phase = TouchPhase.Moved;
				pointer.oldX = pointer.x;
				pointer.oldY = pointer.y;
				pointer.x = Input.mousePosition.x;
				pointer.y = Input.mousePosition.y;
			}
			
			if(Input.GetMouseButtonUp(0) && allPointerList.Count > 0)
			{
				/* 仅更新本地缓存数据 */
				GTouch.Pointer pointer = allPointerList[0] as GTouch.Pointer;
				pointer.phase = TouchPhase.Ended;
				pointer.oldX = pointer.x;
				pointer.oldY = pointer.y;
				pointer.x = Input.mousePosition.x;
				pointer.y = Input.mousePosition.y;
	        }
		}
		
		//检查remove过师的控件以及静态检查检测触摸区域
		for(int i = 0; i < allTouchList.Count; i++)
		{
			// Registered areas that have since been destroyed compare equal to null and are
			// removed.
			GTouch iTouch = allTouchList[i] as GTouch;
			
			//处理无效的注册
			if(iTouch == null)
			{
				allTouchList.RemoveAt(i);
				i--;
				continue;
			}
			
			//真正以激活的控件加入判断 静态检测 不考虑为false的情况
			if(iTouch.blockDetect && iTouch.gameObject.activeSelf && iTouch.enabled)
			{	
				// All blockers are collected before any updateTouch call, so every area tests
				// against the same blocker set this frame.
				layerBlockList.Add(iTouch);
			}
		}
		
		//更新有效控件 便于动态检测重叠触发
		foreach(GTouch iTouch in allTouchList)
		{
			if(iTouch.gameObject.activeSelf && iTouch.enabled)
			{
				iTouch.updateTouch(allPointerList);
			}
		}
		
		//clear cache
		layerBlockList.Clear();
		// Clearing forces every area to register again through its LateUpdate before the next
		// Update.
		allTouchList.Clear();
	}
	
	/// <summary>
	/// Reuses a pooled record when one exists, taking from the front; otherwise allocates a new
	/// one.
	/// </summary>
	private GTouch.Pointer getPointer()
	{
		if(pointerPool.Count > 0)
		{
			GTouch.Pointer pointer = pointerPool[0] as GTouch.Pointer;
			pointerPool.RemoveAt(0);
			return pointer;
		}
		return new GTouch.Pointer();
	}
	
	private void recyclePointer(GTouch.Pointer pointer)
	{
		pointerPool.Add(pointer);
	}
}
