/*
 * Turns drags, release slides and pinch or mouse-wheel zoom into an offset (anchorPoint) and a
 * scale (anchorScale), and applies both to the local position and scale of each scroll target.
 * Each updateTouch call keeps one GesturePoint per pointer id in gestureList, measuring per-frame
 * drag distances and decaying them with friction after release. When autoUpdateScroll is set it
 * then calls updateScroll, which handles zoom first and otherwise moves anchorPoint by drag and
 * slide distances and pulls it back inside the touch rect. Target placement relies on stamps taken
 * once by initScrollTarget, and init must run before anchor state is used, which each public
 * setter ensures.
 */
using System;
using System.Collections;
using UnityEngine;


[AddComponentMenu("GDK/GTouchScroll")]
public class GTouchScroll : GTouch
{
	#region public parameters
	/// <summary>
	/// Each entry's target is moved by anchorPoint times its scrollRate and scaled by anchorScale;
	/// entries with a null target are skipped everywhere.
	/// </summary>
	public ScrollObject[] scrollTargets;
	/// <summary>
	/// getScrollRange shifts this origin by zoomOffset, multiplies scrollSize by anchorScale and
	/// places the rect according to touchAlign.
	/// </summary>
	public Vector2 scrollOrigin;
	public Vector2 scrollSize;
	/// <summary>
	/// When true, content dragged past an edge eases back only after release; when false it is
	/// snapped back to the edge in the same update.
	/// </summary>
	public bool scrollSpringAction = true;
	/// <summary>
	/// Clamped to 0..1; the fraction of the remaining slide distance removed per 1/60 s after
	/// release.
	/// </summary>
	public float scrollFriction = 0.05f;
	/// <summary>
	/// Multiplies the last per-frame drag distance once, on the frame the pointer is lifted, to
	/// give the starting slide distance.
	/// </summary>
	public float scrollSlideSpeed = 1f;
	/// <summary>
	/// Clamped to 0..1; the fraction of the gap to the boundary closed per 1/60 s during
	/// spring-back.
	/// </summary>
	public float scrollAlignSpeed = 0.2f;
	/// <summary>
	/// When false, updateTouch only tracks gestures and updateScroll has to be called by the owner.
	/// </summary>
	public bool autoUpdateScroll = true;
	public bool scrollAxisX;
	public bool scrollAxisY;
	/// <summary>
	/// Reversing negates the anchorPoint component when placing targets and when computing the zoom
	/// pivot.
	/// </summary>
	public bool scrollReverseX;
	public bool scrollReverseY;
	/// <summary>
	/// Threshold compared against WorldPixelToCM of per-frame movement; until some component
	/// reaches it, smaller components are zeroed so small jitters do not scroll.
	/// </summary>
	public float scrollMinCM;
	public bool usePinchZoom;
	public bool zoomSpringAction = true;
	public float zoomSpeed = 1f;
	/// <summary>
	/// With zoomSpringAction the scale may pass these limits and eases back afterwards; without it
	/// the scale is clamped to them while zooming.
	/// </summary>
	public float minZoomScale = 0.5f;
	public float maxZoomScale = 1.5f;
	#endregion

	#region private parameters
	[NonSerialized]
	private ArrayList gestureList;
	[NonSerialized]
	private bool overDragMinimum;
	[NonSerialized]
	private Vector2 anchorPoint;
	[NonSerialized]
	private float anchorScale;
	[NonSerialized]
	private float anchorScaleOrigin;
	[NonSerialized]
	private float anchorScaleOriginStamp;
	[NonSerialized]
	private Vector3[] targetPositionStamps;
	[NonSerialized]
	private Vector3[] targetRelativeStamps;
	[NonSerialized]
	private Vector3[] targetScaleStamps;
	[NonSerialized]
	private Vector2 zoomOffset;
	[NonSerialized]
	private Vector3 zoomCenter;
	/// <summary>
	/// Pivot used by the previous updateZoom call; a different zoomCenter rebases the zoom math.
	/// </summary>
	[NonSerialized]
	private Vector3 zoomCenterStamp;
	/// <summary>
	/// zoomOffset at the moment the current pivot was first used.
	/// </summary>
	[NonSerialized]
	private Vector3 zoomOrigin;
	[NonSerialized]
	private int defaultIDCatch = -1;
	GesturePoint[] gesturePool;
	/// <summary>
	/// Builds ten pooled points on first use and returns the first one not marked isUsing; past ten
	/// it returns a fresh object outside the pool.
	/// </summary>
	GesturePoint getGesturePoint()
	{
		if (gesturePool == null)
		{
			gesturePool = new GesturePoint[10];
			for (int i = 0; i < gesturePool.Length; i++)
			{
				gesturePool[i] = new GesturePoint();
			}
		}

		for (int i = 0; i < gesturePool.Length; i++)
		{
			if (!gesturePool[i].isUsing)
				return gesturePool[i];
		}

		Debug.Log("GTouchGesture.getGesturePoint(): gesture point > 10, this should not be happened!!");
		return new GesturePoint();
	}
	#endregion

	#region class

	[Serializable]
	public class ScrollObject
	{
		public GameObject target;
		public float scrollRate = 1f;
	}

	/// <summary>
	/// Tracks one pointer id; distance is movement since the last update while dragging, and the
	/// decaying slide after release.
	/// </summary>
	class GesturePoint
	{
		public bool isUsing;
		public bool isDragging; // screen behavior
		public int id; // finger id

		public Vector3 oldPoint;
		public Vector3 distance;

		/// <summary>
		/// getDraggedRangeSincePressed measures from this point, and clearMoved resets it to
		/// oldPoint.
		/// </summary>
		public Vector3 pressedStamp; // prevent sliding back from last drag
	}
	#endregion

	#region public function
	/// <summary>
	/// Keeps the current y and goes through setAnchorPoint so the value is brought into range and
	/// targets are moved.
	/// </summary>
	public void setAnchorPointX(float x)
	{
		setAnchorPoint(x, anchorPoint.y);
	}
	public float getAnchorPointX()
	{
		return anchorPoint.x;
	}
	public void setAnchorPointY(float y)
	{
		this.setAnchorPoint(anchorPoint.x, y);
	}
	public float getAnchorPointY()
	{
		return anchorPoint.y;
	}
	/// <summary>
	/// init runs first so a later first init cannot overwrite these values with zero; alignRange
	/// then pulls them into range and repositions targets.
	/// </summary>
	public void setAnchorPoint(float x, float y)
	{
		init();
		anchorPoint.x = x;
		anchorPoint.y = y;
		alignRange();
	}
	/// <summary>
	/// Maps 0..1 onto 0..(scrollSize.x minus touch width), using scrollSize unscaled by
	/// anchorScale; targets are not moved until alignRange, updateScroll or updateZoom runs.
	/// </summary>
	public void setAnchorScrollX(float anchorX)
	{
		init();
		float touchLength = this.getTouchRange().width;
		if (scrollSize.x > touchLength)
		{
			float lengthMax = scrollSize.x - touchLength;
			anchorPoint.x = lengthMax * anchorX; // 對齊本來位置0, 中心0.5, 另一端1
		}
		else
		{
			anchorPoint.x = 0f;
		}
	}
	/// <summary>
	/// Inverse of setAnchorScrollX, and 0 whenever the content is not wider than the touch rect.
	/// </summary>
	public float getAnchorScrollX()
	{
		float touchLength = this.getTouchRange().width;
		if (scrollSize.x > touchLength)
		{
			return anchorPoint.x / (scrollSize.x - touchLength); // 對齊本來位置0, 中心0.5, 另一端1
		}
		else
		{
			return 0f;
		}
	}
	public void setAnchorScrollY(float anchorY)
	{
		init();
		float touchLength = this.getTouchRange().height;
		if (scrollSize.y > touchLength)
		{
			float lengthMax = scrollSize.y - touchLength;
			anchorPoint.y = lengthMax * anchorY; // 對齊本來位置0, 中心0.5, 另一端1
		}
		else
		{
			anchorPoint.y = 0f;
		}
	}
	public float getAnchorScrollY()
	{
		float touchLength = this.getTouchRange().height;
		if (scrollSize.y > touchLength)
		{
			return anchorPoint.y / (scrollSize.y - touchLength); // 對齊本來位置0, 中心0.5, 另一端1
		}
		else
		{
			return 0f;
		}
	}
	/// <summary>
	/// No clamping to minZoomScale or maxZoomScale happens here; updateZoom rescales targets around
	/// the current zoomCenter.
	/// </summary>
	public void setAnchorZoom(float zoom)
	{
		init();
		anchorScale = zoom;
		updateZoom();
	}

	public float getAnchorZoom()
	{
		return anchorScale;
	}

	/// <summary>
	/// Per axis, and only when the scroll rect is larger than the touch rect, an edge left inside
	/// the touch rect is snapped to the matching touch edge; the scrollAxis flags are not checked
	/// here.
	/// </summary>
	public void alignRange()
	{
		init();

		Rect touchRange = this.getTouchRange();
		Rect scrollRange = this.getScrollRange();

		float lastLeft = touchRange.x;
		float lastRight = touchRange.x + touchRange.width;
		float tempLeft = anchorPoint.x + scrollRange.x;
		float tempRight = anchorPoint.x + scrollRange.x + scrollRange.width;
		if (scrollRange.width > touchRange.width)
		{
			tempLeft = anchorPoint.x + scrollRange.x;
			tempRight = anchorPoint.x + scrollRange.x + scrollRange.width;
			// Example: touch x 0 width 400 and scroll x 0 width 1000; anchor 50 gives left 50 > 0
			// and snaps to 0, while anchor -700 gives right 300 < 400 and snaps to 400 - 1000 =
			// -600.
			float outReturnForce = (tempLeft > lastLeft) ?
				touchRange.x - scrollRange.x :
				touchRange.x + touchRange.width - scrollRange.x - scrollRange.width;
			if (tempLeft > lastLeft || tempRight < lastRight)
			{
				anchorPoint.x = outReturnForce;
			}
		}

		float lastTop = touchRange.y;
		float lastBottom = touchRange.y + touchRange.height;
		float tempTop = anchorPoint.y + scrollRange.y;
		float tempBottom = anchorPoint.y + scrollRange.y + scrollRange.height;
		if (scrollRange.height > touchRange.height)
		{
			tempTop = anchorPoint.y + scrollRange.y;
			tempBottom = anchorPoint.y + scrollRange.y + scrollRange.height;
			float outReturnForce = (tempTop > lastTop) ?
				touchRange.y - scrollRange.y :
				touchRange.y + touchRange.height - scrollRange.y - scrollRange.height;
			if (tempTop > lastTop || tempBottom < lastBottom)
			{
				anchorPoint.y = outReturnForce;
			}
		}

		// Stamps may not exist yet if this runs before Start, so they are created here.
		this.initScrollTarget();
		if (scrollTargets != null && targetPositionStamps != null)
		{
			for (int i = 0; i < scrollTargets.Length; i++)
			{
				if (scrollTargets[i].target == null)
					continue;
				// The target's original offset from this object is scaled by anchorScale, then
				// anchor times scrollRate and zoomOffset are added; stamp (10,0,0), relative zero,
				// scale 2, rate 1, anchor.x 5 and zero zoomOffset give (25,0,0).
				scrollTargets[i].target.transform.localPosition =
					targetRelativeStamps[i] +
					(targetPositionStamps[i] - targetRelativeStamps[i]) * anchorScale +
					new Vector3(
					scrollTargets[i].scrollRate * (scrollReverseX ? -anchorPoint.x : anchorPoint.x) + zoomOffset.x,
					scrollTargets[i].scrollRate * (scrollReverseY ? -anchorPoint.y : anchorPoint.y) + zoomOffset.y, 0);
			}
		}
	}

	/// <summary>
	/// Zoom is handled first, and a frame that zooms returns without scrolling; otherwise each
	/// enabled axis adds drag and slide distances, then snaps or springs back into range.
	/// </summary>
	public void updateScroll()
	{
		init();

		if (usePinchZoom)
		{
			bool isZooming = false;
			float zoomScale = 0f;

			// On iPhone and Android the first two pointers pinch; on other platforms the mouse
			// wheel zooms at the cursor.
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				if (getPointerCount() >= 2)
				{
					Vector3 A = getPointerInWorld(0);
					Vector3 B = getPointerInWorld(1);
					Vector3 oldA = getOldPointerInWorld(0);
					Vector3 oldB = getOldPointerInWorld(1);

					// should do by Finger ID
					this.zoomCenter = Vector3.Lerp(A, B, 0.5f);

					Vector3 vA = A - oldA;
					Vector3 vB = B - oldB;
					float oldDist = Vector3.Distance(oldA, oldB);
					float dist = Vector3.Distance(A, B);

					// The step is the average movement of the two pointers times zoomSpeed,
					// positive when they spread apart; equal distances give 0 but still count as
					// zooming.
					if (oldDist < dist)
					{
						zoomScale = (vA.magnitude + vB.magnitude) / 2f * this.zoomSpeed;
					}
					else if (oldDist > dist)
					{
						zoomScale = -(vA.magnitude + vB.magnitude) / 2f * this.zoomSpeed;
					}

					isZooming = true;
				}
			}
			else
			{
				// Without useCamera the wheel keeps the previous zoomCenter.
				if (this.useCamera != null)
				{
					zoomCenter = useCamera.ScreenToWorldPoint(Input.mousePosition);
				}

				float wheel = Input.GetAxis("Mouse ScrollWheel");
				// Only the sign of the wheel axis matters: each non-zero reading adds ±0.05 ×
				// zoomSpeed.
				if (wheel > 0)
				{
					zoomScale = 0.05f * this.zoomSpeed;
					isZooming = true;
				}
				else if (wheel < 0)
				{
					zoomScale = -0.05f * this.zoomSpeed;
					isZooming = true;
				}
			}

			// Outside the limits the step is halved as resistance; at 1.6 with max 1.5, a 0.1 step
			// gives 1.65.
			if (anchorScale < minZoomScale || anchorScale > maxZoomScale)
			{
				anchorScale += zoomScale * 0.5f;
			}
			else
			{
				anchorScale += zoomScale;
			}

			// Zooming and spring-back both discard gesture distances so the same frames do not
			// also scroll.
			if (isZooming)
			{
				this.clearMoved(); // clear all the sliding

				if (!this.zoomSpringAction)
				{
					anchorScale = Mathf.Clamp(anchorScale, this.minZoomScale, this.maxZoomScale);
				}
				this.updateZoom();
			}
			else
			{
				if (zoomSpringAction)
				{
					if (!isZooming && (anchorScale < minZoomScale || anchorScale > maxZoomScale))
					{
						this.clearMoved(); // clear all the sliding

						// The scale moves toward the nearer limit by zoomSpeed × timeDelta, for
						// example 0.016 per call with zoomSpeed 1 and timeDelta 0.016.
						float zoomTarget = (anchorScale < minZoomScale) ? this.minZoomScale : this.maxZoomScale;

						anchorScale = Mathf.MoveTowards(
							  anchorScale,
							  zoomTarget,
							  zoomSpeed * GTouchManager.manager().timeDelta);
						this.updateZoom();
					}
				}
			}

			if (isZooming)
				return;
		}

		// Spring-back is held off while the pointer is pressed or dragging.
		bool isNowUse = (getState() == TOUCH_PRESS) ||
						(getState() == TOUCH_DRAG);

		// Drag force multiplier used once the content is already past an edge.
		float tempFactor = 0.33f;
		Rect touchRange = this.getTouchRange();
		Rect scrollRange = this.getScrollRange();

		float lastLeft = touchRange.x;
		float lastRight = touchRange.x + touchRange.width;
		float tempLeft = anchorPoint.x + scrollRange.x;
		float tempRight = anchorPoint.x + scrollRange.x + scrollRange.width;
		// If the axis is disabled or the content is not larger than the touch rect, this axis is
		// left unchanged.
		if (scrollAxisX && scrollRange.width > touchRange.width)
		{
			// The edge test uses the position before this call's drag is added.
			anchorPoint.x +=
			((tempLeft > lastLeft) || (tempRight < lastRight)) ?
				getDraggedRange().x * tempFactor : // exceed range, rescale drag force
				getDraggedRange().x;

			// Slide is only added while the content overhangs both edges, so once an edge enters
			// the range the slide stops and spring-back takes over.
			if (tempLeft < lastLeft && tempRight > lastRight) // the box make scroll
			{
				anchorPoint.x += getSlideRange().x;
			}

			tempLeft = anchorPoint.x + scrollRange.x;
			tempRight = anchorPoint.x + scrollRange.x + scrollRange.width;

			// The anchor value that puts the offending edge onto the matching touch edge, the same
			// rule alignRange uses.
			float outReturnForce = (tempLeft > lastLeft) ?
				touchRange.x - scrollRange.x :
				touchRange.x + touchRange.width - scrollRange.x - scrollRange.width;

			if (!scrollSpringAction)
			{
				if (tempLeft > lastLeft || tempRight < lastRight)
				{
					anchorPoint.x = outReturnForce;
				}
			}
			else if (!isNowUse)
			{
				if (tempLeft > lastLeft || tempRight < lastRight)
				{
					float distV = Mathf.Clamp01(scrollAlignSpeed) * Mathf.Abs(outReturnForce - anchorPoint.x); // move to boundary
					// Scaling by timeDelta × 60 keeps the rate per 1/60 s; with align speed 0.2, a
					// gap of 100 and timeDelta 1/60, the anchor moves 20.
					distV = distV * GTouchManager.manager().timeDelta * 60f;
					anchorPoint.x = Mathf.MoveTowards(anchorPoint.x, outReturnForce, distV);
				}
			}
		}

		float lastTop = touchRange.y;
		float lastBottom = touchRange.y + touchRange.height;
		float tempTop = anchorPoint.y + scrollRange.y;
		float tempBottom = anchorPoint.y + scrollRange.y + scrollRange.height;
		// Same steps as the x axis, using top and bottom edges.
		if (scrollAxisY && scrollRange.height > touchRange.height)
		{
			anchorPoint.y +=
			((tempTop > lastTop) || (tempBottom < lastBottom)) ?
				getDraggedRange().y * tempFactor : // exceed range, rescale drag force
				getDraggedRange().y;

			if (tempTop < lastTop && tempBottom > lastBottom) // the box make scroll
			{
				anchorPoint.y += getSlideRange().y;
			}

			tempTop = anchorPoint.y + scrollRange.y;
			tempBottom = anchorPoint.y + scrollRange.y + scrollRange.height;

			float outReturnForce = (tempTop > lastTop) ?
				touchRange.y - scrollRange.y :
				touchRange.y + touchRange.height - scrollRange.y - scrollRange.height;

			if (!scrollSpringAction)
			{
				if (tempTop > lastTop || tempBottom < lastBottom)
				{
					anchorPoint.y = outReturnForce;
				}
			}
			else if (!isNowUse)
			{
				if (tempTop > lastTop || tempBottom < lastBottom)
				{
					float distV = Mathf.Clamp01(scrollAlignSpeed) * Mathf.Abs(outReturnForce - anchorPoint.y); // move to boundary
					distV = distV * GTouchManager.manager().timeDelta * 60f;
					anchorPoint.y = Mathf.MoveTowards(anchorPoint.y, outReturnForce, distV);
				}
			}
		}

		this.initScrollTarget();
		if (scrollTargets != null && targetPositionStamps != null)
		{
			for (int i = 0; i < scrollTargets.Length; i++)
			{
				if (scrollTargets[i].target == null)
					continue;
				scrollTargets[i].target.transform.localPosition =
					targetRelativeStamps[i] +
					(targetPositionStamps[i] - targetRelativeStamps[i]) * anchorScale +
					new Vector3(
					scrollTargets[i].scrollRate * (scrollReverseX ? -anchorPoint.x : anchorPoint.x) + zoomOffset.x,
					scrollTargets[i].scrollRate * (scrollReverseY ? -anchorPoint.y : anchorPoint.y) + zoomOffset.y, 0);
			}
		}
	}

	/// <summary>
	/// get dragging distance current frame
	/// </summary>
	public Vector3 getDraggedRange(bool local = true)
	{
		// When no gesture has the id (for example while defaultIDCatch is -1), the result is zero.
		return getDraggedRange(this.defaultIDCatch, local);
	}
	/// <summary>
	/// Non-zero only while the pointer is down, and converted by lossyScale when local is true.
	/// </summary>
	public Vector3 getDraggedRange(int id, bool local = true)
	{
		if (this.gestureList == null)
			return Vector3.zero;

		for (int i = 0; i < gestureList.Count; i++)
		{
			GesturePoint gp = (GesturePoint)gestureList[i];
			if (gp.id == id)
			{
				if (gp.isDragging)
				{
					return local ? worldToLocal(gp.distance) : gp.distance;
				}
				else
				{
					return Vector3.zero;
				}
			}
		}
		return Vector3.zero;
	}

	/// <summary>
	/// get dragging distance form start pressed point
	/// </summary>
	public Vector3 getDraggedRangeSincePressed(bool local = true)
	{
		return getDraggedRangeSincePressed(this.defaultIDCatch, local);
	}
	public Vector3 getDraggedRangeSincePressedInCM()
	{
		return getDraggedRangeSincePressedInCM(this.defaultIDCatch);
	}
	/// <summary>
	/// oldPoint minus pressedStamp while dragging, and zero after release.
	/// </summary>
	public Vector3 getDraggedRangeSincePressed(int id, bool local = true)
	{
		if (this.gestureList == null)
			return Vector3.zero;

		for (int i = 0; i < gestureList.Count; i++)
		{
			GesturePoint gp = (GesturePoint)gestureList[i];
			if (gp.id == id)
			{
				if (gp.isDragging)
				{
					return local ? worldToLocal(gp.oldPoint - gp.pressedStamp) : (gp.oldPoint - gp.pressedStamp);
				}
				else
				{
					return Vector3.zero;
				}
			}
		}
		return Vector3.zero;
	}
	/// <summary>
	/// Works on world distances and converts each component with WorldPixelToCM.
	/// </summary>
	public Vector3 getDraggedRangeSincePressedInCM(int id)
	{
		Vector3 diff = getDraggedRangeSincePressed(id, false);
		diff.x = this.WorldPixelToCM(diff.x);
		diff.y = this.WorldPixelToCM(diff.y);
		diff.z = this.WorldPixelToCM(diff.z);
		return diff;
	}

	/// <summary>
	/// get sliding distance
	/// </summary>
	public Vector3 getSlideRange(bool local = true)
	{
		return getSlideRange(this.defaultIDCatch, local);
	}
	/// <summary>
	/// Non-zero only after release, while the slide distance decays.
	/// </summary>
	public Vector3 getSlideRange(int id, bool local = true)
	{
		if (this.gestureList == null)
			return Vector3.zero;

		for (int i = 0; i < gestureList.Count; i++)
		{
			GesturePoint gp = (GesturePoint)gestureList[i];
			if (gp.id == id)
			{
				if (!gp.isDragging)
				{
					return local ? worldToLocal(gp.distance) : gp.distance;
				}
				else
				{
					return Vector3.zero;
				}
			}
		}
		return Vector3.zero;
	}

	/// <summary>
	/// get total distance during touch is dragging and slide
	/// </summary>
	public Vector3 getMovedRange(bool local = true)
	{
		return getMovedRange(this.defaultIDCatch, local);
	}
	/// <summary>
	/// Returns distance whether the gesture is dragging or sliding.
	/// </summary>
	public Vector3 getMovedRange(int id, bool local = true)
	{
		if (this.gestureList == null)
			return Vector3.zero;

		for (int i = 0; i < gestureList.Count; i++)
		{
			GesturePoint gp = (GesturePoint)gestureList[i];
			if (gp.id == id)
			{
				return local ? worldToLocal(gp.distance) : gp.distance;
			}
		}
		return Vector3.zero;
	}

	/// <summary>
	/// stop slide
	/// </summary>
	public void stopSlide()
	{
		if (this.gestureList == null)
			return;

		for (int i = 0; i < gestureList.Count; i++)
		{
			GesturePoint gp = (GesturePoint)gestureList[i];
			if (!gp.isDragging)
			{
				gp.distance = Vector3.zero;
				break;
			}
		}
	}
	/// <summary>
	/// Same as stopSlide(), limited to the given pointer id.
	/// </summary>
	public void stopSlide(int id)
	{
		if (this.gestureList == null)
			return;

		for (int i = 0; i < gestureList.Count; i++)
		{
			GesturePoint gp = (GesturePoint)gestureList[i];
			if (gp.id == id && !gp.isDragging)
			{
				gp.distance = Vector3.zero;
				break;
			}
		}
	}

	/// <summary>
	/// reset all data
	/// </summary>
	public void clearMoved()
	{
		if (this.gestureList == null)
			return;

		for (int i = 0; i < gestureList.Count; i++)
		{
			GesturePoint gp = (GesturePoint)gestureList[i];
			gp.distance = Vector3.zero;
			gp.pressedStamp = gp.oldPoint;
		}
	}

	/// <summary>
	/// sum of Size, Position and Anchor points
	/// </summary>
	public Rect getScrollRange()
	{
		init();

		Vector2 tempOrigin = new Vector2(scrollOrigin.x, scrollOrigin.y);
		tempOrigin = tempOrigin + zoomOffset;

		Vector2 tempSize = new Vector2(scrollSize.x, scrollSize.y);
		tempSize = tempSize * anchorScale;
		switch (touchAlign)
		{
			case Align.TopLeft: return new Rect(tempOrigin.x - tempSize.x * 0.0f, tempOrigin.y - tempSize.y * 1.0f, tempSize.x, tempSize.y);
			case Align.TopCenter: return new Rect(tempOrigin.x - tempSize.x * 0.5f, tempOrigin.y - tempSize.y * 1.0f, tempSize.x, tempSize.y);
			case Align.TopRight: return new Rect(tempOrigin.x - tempSize.x * 1.0f, tempOrigin.y - tempSize.y * 1.0f, tempSize.x, tempSize.y);
			case Align.MidLeft: return new Rect(tempOrigin.x - tempSize.x * 0.0f, tempOrigin.y - tempSize.y * 0.5f, tempSize.x, tempSize.y);
			case Align.MidCenter: return new Rect(tempOrigin.x - tempSize.x * 0.5f, tempOrigin.y - tempSize.y * 0.5f, tempSize.x, tempSize.y);
			case Align.MidRight: return new Rect(tempOrigin.x - tempSize.x * 1.0f, tempOrigin.y - tempSize.y * 0.5f, tempSize.x, tempSize.y);
			case Align.BotLeft: return new Rect(tempOrigin.x - tempSize.x * 0.0f, tempOrigin.y - tempSize.y * 0.0f, tempSize.x, tempSize.y);
			case Align.BotCenter: return new Rect(tempOrigin.x - tempSize.x * 0.5f, tempOrigin.y - tempSize.y * 0.0f, tempSize.x, tempSize.y);
			case Align.BotRight: return new Rect(tempOrigin.x - tempSize.x * 1.0f, tempOrigin.y - tempSize.y * 0.0f, tempSize.x, tempSize.y);
		}
		return new Rect(0, 0, 0, 0);
	}
	#endregion

	#region private function
	/// <summary>
	/// Divides each axis by lossyScale, and returns 0 on any axis whose scale is zero instead of
	/// dividing by it.
	/// </summary>
	Vector3 worldToLocal(Vector3 world)
	{
		Vector3 scale = transform.lossyScale;
		return new Vector3(
			scale.x == 0 ? 0 : world.x / scale.x,
			scale.y == 0 ? 0 : world.y / scale.y,
			scale.z == 0 ? 0 : world.z / scale.z);
	}


	protected override void Awake()
	{
		base.Awake();
		init();
	}

	/// <summary>
	/// Runs once, keyed on gestureList being null, and starts with zero anchor and scale 1.
	/// </summary>
	void init()
	{
		if (gestureList != null)
			return;

		gestureList = new ArrayList();

		anchorPoint = Vector2.zero;
		anchorScale = 1f;
		anchorScaleOrigin = anchorScale;
		anchorScaleOriginStamp = anchorScaleOrigin;
	}

	void Start()
	{
		this.initScrollTarget();
	}

	/// <summary>
	/// targetRelativeStamps holds this object's position in each target's parent space, or world
	/// space without a parent, and serves as the pivot about which anchorScale scales that target's
	/// offset.
	/// </summary>
	private void initScrollTarget()
	{
		if (targetPositionStamps != null)
			return;

		if (scrollTargets != null)
		{
			this.targetPositionStamps = new Vector3[scrollTargets.Length];
			this.targetRelativeStamps = new Vector3[scrollTargets.Length];
			for (int i = 0; i < scrollTargets.Length; i++)
			{
				if (scrollTargets[i].target == null)
					continue;

				targetPositionStamps[i] = scrollTargets[i].target.transform.localPosition;
				targetRelativeStamps[i] =
					(scrollTargets[i].target.transform.parent == null) ?
						this.transform.position :
						scrollTargets[i].target.transform.parent.InverseTransformPoint(this.transform.position);
			}

			this.targetScaleStamps = new Vector3[scrollTargets.Length];
			for (int i = 0; i < scrollTargets.Length; i++)
			{
				if (scrollTargets[i].target == null)
					continue;

				targetScaleStamps[i] = scrollTargets[i].target.transform.localScale;
			}
		}
	}

	/// <summary>
	/// Matches current pointers to tracked gestures, then updates release, slide decay and removal,
	/// and finally scrolls if autoUpdateScroll is set.
	/// </summary>
	protected override void updateTouch()
	{
		if (this.gestureList == null)
			return;

		for (int i = 0; i < this.getPointerCount(); i++)
		{
			Vector3 point = this.getPointerInWorld(i);
			bool isFound = false;

			for (int j = 0; j < gestureList.Count; j++)
			{
				GesturePoint gp = (GesturePoint)gestureList[j];
				if (gp.id == this.getPointerID(i))
				{
					if (this.defaultIDCatch == -1)
					{
						this.defaultIDCatch = gp.id;
					}

					// Movement since the last update, or zero on the first update of a new press.
					gp.distance = gp.isDragging ? point - gp.oldPoint : Vector3.zero;
					gp.oldPoint = point;
					if (!gp.isDragging)
					{
						gp.pressedStamp = point;
					}
					gp.isDragging = true;

					// x, y and z are checked in order, so with scrollMinCM 0.5, movement of x 0.2
					// cm and y 0.6 cm zeroes x, keeps y and sets the flag.
					if (!overDragMinimum && this.WorldPixelToCM(Mathf.Abs(gp.distance.x)) < this.scrollMinCM)
					{
						gp.distance.x = 0;
					}
					else
					{
						overDragMinimum = true;
					}

					if (!overDragMinimum && this.WorldPixelToCM(Mathf.Abs(gp.distance.y)) < this.scrollMinCM)
					{
						gp.distance.y = 0;
					}
					else
					{
						overDragMinimum = true;
					}

					if (!overDragMinimum && this.WorldPixelToCM(Mathf.Abs(gp.distance.z)) < this.scrollMinCM)
					{
						gp.distance.z = 0;
					}
					else
					{
						overDragMinimum = true;
					}

					isFound = true;
					break;
				}
			}
			// A new pointer id takes a pooled point that starts dragging with zero distance.
			if (!isFound)
			{
				GesturePoint gp = this.getGesturePoint();
				gp.isUsing = true;
				gp.isDragging = true;
				gp.id = this.getPointerID(i);

				if (this.defaultIDCatch == -1)
				{
					this.defaultIDCatch = gp.id;
				}

				gp.oldPoint = point;
				gp.distance = Vector3.zero;
				gp.pressedStamp = point;
				gestureList.Add(gp);
			}
		}

		if (getPointerCount() == 0)
		{
			overDragMinimum = false;
		}

		for (int i = 0; i < gestureList.Count; i++)
		{
			GesturePoint gp = (GesturePoint)gestureList[i];

			bool hasFound = false;
			for (int j = 0; j < getPointerCount(); j++)
			{
				if (gp.id == getPointerID(j))
				{
					hasFound = true;
					break;
				}
			}

			// A lifted pointer's since-pressed distance is reset to zero.
			if (!hasFound)
			{
				gp.pressedStamp = gp.oldPoint;
			}

			if (gp.isDragging)
			{
				bool showFound = false;
				for (int j = 0; j < getPointerCount(); j++)
				{
					if (gp.id == getPointerID(j))
					{
						showFound = true;
						break;
					}
				}
				// On the release update the last drag distance is multiplied by scrollSlideSpeed
				// to start the slide.
				gp.isDragging = showFound;

				if (!gp.isDragging)
				{
					gp.distance = gp.distance * scrollSlideSpeed;
				}
			}

			if (!gp.isDragging)
			{
				// Friction 0.05, distance 10 and timeDelta 1/60 leave 9.5; friction is applied on
				// the release update too.
				float move = Mathf.Clamp01(scrollFriction) * gp.distance.magnitude;
				move = move * GTouchManager.manager().timeDelta * 60f;
				gp.distance = Vector3.MoveTowards(gp.distance, Vector3.zero, move);

				// Once the slide reaches zero the point returns to the pool, and i-- keeps the
				// loop on the next element after RemoveAt.
				if (gp.distance == Vector3.zero)
				{
					if (this.defaultIDCatch == gp.id)
					{
						this.defaultIDCatch = -1;
					}
					gp.isUsing = false;
					gestureList.RemoveAt(i);
					i--;
				}
			}
		}

		if (getPointerCount() >= 2)
		{
			clearMoved();
		}

		if (this.autoUpdateScroll)
		{
			updateScroll();
		}
	}

	/// <summary>
	/// A pivot that differs from the last one rebases the scale and offset origins so earlier zoom
	/// is kept; pivot local x 100, zero anchor, origin scale 1, scale 1.2 and zero zoomOrigin give
	/// zoomOffset.x -20.
	/// </summary>
	void updateZoom()
	{
		if (this.zoomCenterStamp != zoomCenter)
		{
			this.anchorScaleOrigin = anchorScaleOriginStamp;
			this.zoomOrigin = zoomOffset;
		}

		// The pivot is taken into this object's local space, and the anchor is removed so it is
		// measured relative to the content.
		Vector3 trans = transform.InverseTransformPoint(zoomCenter);
		Vector3 localPos = trans - new Vector3(
			scrollReverseX ? -anchorPoint.x : anchorPoint.x,
			scrollReverseY ? -anchorPoint.y : anchorPoint.y, 0); // one value is not one to one due to zoom scale of anchor value
		zoomOffset = -(anchorScale - anchorScaleOrigin) * localPos + zoomOrigin;
		zoomCenterStamp = zoomCenter;
		this.anchorScaleOriginStamp = anchorScale;

		this.initScrollTarget();
		if (scrollTargets != null && targetScaleStamps != null)
		{
			for (int i = 0; i < scrollTargets.Length; i++)
			{
				if (scrollTargets[i].target == null)
					continue;

				// Only x and y follow anchorScale; z keeps its stamped value.
				Vector3 tempScale = (targetScaleStamps[i] * anchorScale);
				tempScale.z = targetScaleStamps[i].z;

				scrollTargets[i].target.transform.localScale = tempScale;
				scrollTargets[i].target.transform.localPosition =
					targetRelativeStamps[i] +
					(targetPositionStamps[i] - targetRelativeStamps[i]) * anchorScale +
					new Vector3(
					scrollTargets[i].scrollRate * (scrollReverseX ? -anchorPoint.x : anchorPoint.x) + zoomOffset.x,
					scrollTargets[i].scrollRate * (scrollReverseY ? -anchorPoint.y : anchorPoint.y) + zoomOffset.y, 0);
			}
		}
	}

	/// <summary>
	/// Draws the scroll rect in blue, shifted by anchorPoint along the camera's right and up axes
	/// and scaled by lossyScale; outside play mode in the editor anchorScale is reset to 1 first.
	/// </summary>
	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();

		if (useCamera == null)
			return;

		if (Application.isEditor && !Application.isPlaying)
		{
			anchorScale = 1f;
		}

		Transform trans = useCamera.transform;
		Vector3 right = trans.right;
		Vector3 up = trans.up;
		Vector3 origin = this.transform.position + right * anchorPoint.x * this.transform.lossyScale.x + up * anchorPoint.y * this.transform.lossyScale.y;

		Rect scrollRange = getScrollRange();
		scrollRange.x *= this.transform.lossyScale.x;
		scrollRange.y *= this.transform.lossyScale.y;
		scrollRange.width *= this.transform.lossyScale.x;
		scrollRange.height *= this.transform.lossyScale.y;

		Vector3 lt = origin + right * scrollRange.x + up * scrollRange.y + up * scrollRange.height;
		Vector3 rt = origin + right * scrollRange.x + right * scrollRange.width + up * scrollRange.y + up * scrollRange.height;
		Vector3 rb = origin + right * scrollRange.x + right * scrollRange.width + up * scrollRange.y;
		Vector3 lb = origin + right * scrollRange.x + up * scrollRange.y;
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(lt, rt);
		Gizmos.DrawLine(rt, rb);
		Gizmos.DrawLine(rb, lb);
		Gizmos.DrawLine(lb, lt);
	}
	#endregion
}
