/*
 * Overlays a second camera that renders only a rectangular window of a target camera's view, sized
 * and placed in world units around this object. Each LateUpdate copies the target's projection
 * settings and builds the window rectangle from size and alignment. It intersects that rectangle
 * with the window of the nearest ancestor carrying the same component. The result becomes a
 * position, orthographic size and screen rect for the child camera. Where the window runs past the
 * edges of the target's screen rect, it is trimmed and the camera is recentred on the part that
 * remains.
 */
using UnityEngine;

public class GCameraClipping : MonoBehaviour
{
	/// <summary>
	/// Align.
	/// </summary>
	public enum Align
	{
		/// <summary>
		/// Chooses which point of the window sits on the clipping origin; TopLeft, for example,
		/// puts the origin at the top-left corner, so the window extends right and down from it.
		/// </summary>
		TopLeft, TopCenter, TopRight,
		MidLeft, MidCenter, MidRight,
		BotLeft, BotCenter, BotRight,
	}


	/// <summary>
	/// Clipping target.
	/// </summary>
	public Camera clippingTarget;
	/// <summary>
	/// Offset of the window's anchor from this object's position, measured along the target
	/// camera's right and up axes in world units.
	/// </summary>
	public Vector2 clippingOrigin;
	/// <summary>
	/// Window width and height in world units, before any trimming by a parent window.
	/// </summary>
	public Vector2 clippingSize;


	/// <summary>
	/// Clipping align.
	/// </summary>
	public Align clippingAlign = Align.MidCenter;


	/// <summary>
	/// Orthographic size rate.
	/// </summary>
	public float orthographicSizeRate = 1;
	/// <summary>
	/// Created at Start, or on the first update if still unset, and parented to this object.
	/// </summary>
	[HideInInspector]
	public Camera clippingCamera;


	/// <summary>
	/// Clipping range.
	/// </summary>
	private Rect clippingRange;


	/// <summary>
	/// Editor debug.
	/// </summary>
	public Color editorDebugColor = Color.blue;


	#region Unity Method
	private void Start()
	{
		if (clippingTarget != null) { createClippingCamera(); }
	}
	private void LateUpdate()
	{
		// LateUpdate runs after every Update, so the window follows movement of this object and
		// the target within the same frame.
		updateClipping();
	}
	private void OnEnable()
	{
		// Switching the camera object with the component means disabling this script hides the
		// window rather than leaving it rendering with its last setup.
		if (clippingCamera != null) {
			clippingCamera.gameObject.SetActive(true);
		}
	}
	private void OnDisable()
	{
		if (clippingCamera != null) {
			clippingCamera.gameObject.SetActive(false);
		}
	}
	private void OnDestroy()
	{
		if (clippingCamera != null) {
			// Destroyed explicitly so removing only this component does not leave a camera behind
			// under the object.
			Destroy(clippingCamera.gameObject);
		}
	}
	#endregion


	#region Private Method
	private void createClippingCamera()
	{
		// Reuses an existing camera, so calling this every frame creates at most one.
		if (clippingCamera == null) {
			GameObject o = new GameObject("ClippingCamera");
			o.transform.parent = transform;
			clippingCamera = o.AddComponent<Camera>();
		}
	}
	private void updateClipping()
	{
		// Without a target the camera keeps whatever settings it last received.
		if (clippingTarget == null) return;
		createClippingCamera();
		// Clearing only depth and drawing one step above the target lets the window's content
		// render over the target's picture instead of replacing it.
		clippingCamera.clearFlags = CameraClearFlags.Depth;
		clippingCamera.orthographic = clippingTarget.orthographic;
		clippingCamera.nearClipPlane = clippingTarget.nearClipPlane;
		clippingCamera.farClipPlane = clippingTarget.farClipPlane;
		clippingCamera.depth = clippingTarget.depth + 1;
		clippingCamera.useOcclusionCulling = clippingTarget.useOcclusionCulling;
		// Must come before positioning, since every step below reads the mixed clippingRange.
		updateMixRange();
		clippingCamera.transform.forward = clippingTarget.transform.forward;
		Vector3 vx = clippingTarget.transform.right;
		Vector3 vy = clippingTarget.transform.up;
		Vector3 origin = transform.position + vx * clippingOrigin.x + vy * clippingOrigin.y;
		Vector3 localPoint = clippingTarget.transform.InverseTransformPoint(origin);
		// Places the camera at the target's position shifted by the origin's in-plane offset, with
		// its local depth dropped, then moves it to the centre of the range along the target's
		// right and up axes.
		clippingCamera.transform.position = clippingTarget.transform.position + new Vector3(localPoint.x, localPoint.y, 0) + 
			vx * (clippingRange.x + clippingRange.width * 0.5f) + vy * (clippingRange.y + clippingRange.height * 0.5f);

		// hold starts as the window's bottom-left corner in world space and then becomes its
		// position in the target's viewport.
		Vector3 hold = clippingCamera.transform.position - vx * clippingRange.width * 0.5f - vy * clippingRange.height * 0.5f;
		hold = clippingTarget.WorldToViewportPoint(hold);

		// Fraction of the screen the target's rect actually covers; rect x 0.25 and width 0.5 give
		// 0.75, then 0.5, while x -0.2 and width 1 give 0.8, since the off-screen part is already
		// excluded.
		float targetWidthRate = Mathf.Clamp(clippingTarget.rect.x + clippingTarget.rect.width, 0, 1);
		if (clippingTarget.rect.x >= 0) targetWidthRate = Mathf.Clamp(targetWidthRate- clippingTarget.rect.x, 0, 1);
		float targetHeightRate = Mathf.Clamp(clippingTarget.rect.y + clippingTarget.rect.height, 0, 1);
		if (clippingTarget.rect.y >= 0) targetHeightRate = Mathf.Clamp(targetHeightRate - clippingTarget.rect.y, 0, 1);

		// Maps the corner from target-viewport space to screen-normalised space, which Camera.rect
		// expects; a negative rect origin counts as starting at the screen edge.
		hold.x *= targetWidthRate;
		hold.x += clippingTarget.rect.x < 0 ? 0 : clippingTarget.rect.x;
		hold.y *= targetHeightRate;
		hold.y += clippingTarget.rect.y < 0 ? 0 : clippingTarget.rect.y;

		float viewportWidth = clippingTarget.orthographicSize * 2 * clippingTarget.aspect;
		float viewportHeight = clippingTarget.orthographicSize * 2;
		// Converts the window size into a screen fraction; orthographic size 5 and aspect 2 give a
		// 20-unit view width, so a 4-unit window with width rate 0.5 becomes 0.1.
		viewportWidth = viewportWidth == 0 ? 0 : targetWidthRate * clippingRange.width / viewportWidth;
		viewportHeight = viewportHeight == 0 ? 0 : targetHeightRate * clippingRange.height / viewportHeight;

		float left = clippingTarget.rect.x < 0 ? 0 : clippingTarget.rect.x;
		float right = clippingTarget.rect.x + clippingTarget.rect.width > 1 ? 1 : clippingTarget.rect.x + clippingTarget.rect.width;
		// For left overflow, the overflow is converted back to target-viewport units and measured
		// in world space. The camera shifts right by half that length so it centres on the part
		// still visible. The corner then snaps to the edge and the width shrinks.
		if (hold.x < left) {
			float overflow = Mathf.Abs(hold.x - left);
			float overflowRate = targetWidthRate == 0 ? 0 : overflow / targetWidthRate;
			Vector3 w1 = clippingTarget.ViewportToWorldPoint(new Vector3(left + overflowRate, hold.y, hold.z));
			Vector3 w2 = clippingTarget.ViewportToWorldPoint(new Vector3(left, hold.y, hold.z));
			clippingCamera.transform.position += clippingCamera.transform.right * Vector3.Distance(w1, w2) * 0.5f;
			hold.x = left;

			viewportWidth -= overflow;
			if (viewportWidth < 0) {
				viewportWidth = 0;
			}
		} else if (hold.x + viewportWidth > right) {
			// Right overflow mirrors the left case with a shift to the left; the corner stays put
			// because only the far edge moves.
			float overflow = Mathf.Abs(hold.x + viewportWidth - right);
			float overflowRate = targetWidthRate == 0 ? 0 : overflow / targetWidthRate;
			Vector3 w1 = clippingTarget.ViewportToWorldPoint(new Vector3(right, hold.y, hold.z));
			Vector3 w2 = clippingTarget.ViewportToWorldPoint(new Vector3(right - overflowRate, hold.y, hold.z));
			clippingCamera.transform.position += -clippingCamera.transform.right * Vector3.Distance(w1, w2) * 0.5f;

			viewportWidth -= overflow;
			if (viewportWidth < 0) {
				viewportWidth = 0;
			}
		}

		float bot = clippingTarget.rect.y < 0 ? 0 : clippingTarget.rect.y;
		float top = clippingTarget.rect.y + clippingTarget.rect.height > 1 ? 1 : clippingTarget.rect.y + clippingTarget.rect.height;
		// The same trimming is applied vertically against the bottom and top of the target's rect.
		if (hold.y < bot) {
			float overflow = Mathf.Abs(hold.y - bot);
			float overflowRate = targetHeightRate == 0 ? 0 : overflow / targetHeightRate;
			Vector3 w1 = clippingTarget.ViewportToWorldPoint(new Vector3(hold.x, bot + overflowRate, hold.z));
			Vector3 w2 = clippingTarget.ViewportToWorldPoint(new Vector3(hold.x, bot, hold.z));
			clippingCamera.transform.position += clippingCamera.transform.up * Vector3.Distance(w1, w2) * 0.5f;
			hold.y = bot;

			viewportHeight -= overflow;
			if (viewportHeight < 0) {
				viewportHeight = 0;
			}
		} else if (hold.y + viewportHeight > top) {
			float overflow = Mathf.Abs(hold.y + viewportHeight - top);
			float overflowRate = targetHeightRate == 0 ? 0 : overflow / targetHeightRate;
			Vector3 w1 = clippingTarget.ViewportToWorldPoint(new Vector3(hold.x, top, hold.z));
			Vector3 w2 = clippingTarget.ViewportToWorldPoint(new Vector3(hold.x, top - overflowRate, hold.z));
			clippingCamera.transform.position += -clippingCamera.transform.up * Vector3.Distance(w1, w2) * 0.5f;

			viewportHeight -= overflow;
			if (viewportHeight < 0) {
				viewportHeight = 0;
			}
		}

		// Turns the window's share of the target's height back into an orthographic size so the
		// world scale matches; target size 5, height rate 1 and viewport height 0.2 give 1,
		// showing 2 units, which is 10 × 0.2. Dividing by orthographicSizeRate then makes values
		// above 1 zoom in.
		float orthographicSize = targetHeightRate == 0 ? 0 : clippingTarget.orthographicSize * viewportHeight / targetHeightRate;
		orthographicSize = orthographicSizeRate == 0 ? 0 : orthographicSize / orthographicSizeRate;

		clippingCamera.orthographicSize = orthographicSize;
		clippingCamera.rect = new Rect(hold.x, hold.y, viewportWidth, viewportHeight);
	}
	private void updateMixRange()
	{
		// Restarts from the unmixed range on each call so trims from earlier frames never
		// accumulate.
		clippingRange = getClipping();
		GCameraClipping parentClipping = findParent();
		if (parentClipping == null) { return; }
		if (this.transform.forward != parentClipping.transform.forward) {
			Debug.Log("GCameraClipping: can not mix range with child[" + this.gameObject.name + "] and parent[" + parentClipping.gameObject.name + "]");
			return;
		}
		// Refreshes the parent first, so its range is already cut by its own ancestors; the chain
		// is walked again for every descendant each frame.
		parentClipping.updateMixRange();
		// Compares positions in the parent's local space, where the parent's own position is zero.
		Vector3 localPoint = parentClipping.transform.InverseTransformPoint(this.transform.position);
		bool cross = false;
		float thisLeft = localPoint.x + clippingOrigin.x + clippingRange.x;
		float parentLeft = parentClipping.clippingOrigin.x + parentClipping.clippingRange.x;
		// With parentLeft 0, parent width 10, thisLeft -2 and width 5, the width becomes 3 and the
		// window starts at 0.
		if (thisLeft < parentLeft && thisLeft + clippingRange.width > parentLeft) {
			clippingRange.width -= parentLeft - thisLeft;
			clippingRange.x = parentLeft - clippingOrigin.x - localPoint.x;
			thisLeft = parentLeft;
			cross = true;
		}
		if (thisLeft + clippingRange.width > parentLeft + parentClipping.clippingRange.width && thisLeft < parentLeft + parentClipping.clippingRange.width) {
			clippingRange.width = parentLeft + parentClipping.clippingRange.width - thisLeft;
			cross = true;
		}
		// When no edge is crossed, the window is either wholly inside and kept, or wholly outside
		// and collapsed to zero width.
		if (cross == false) {
			if (thisLeft > parentLeft + parentClipping.clippingRange.width
				|| thisLeft + clippingRange.width < parentLeft) {
				clippingRange.width = 0;
			}
		}
		cross = false;
		// The vertical pass repeats the same three cases using bottom and height.
		float thisBot = localPoint.y + clippingOrigin.y + clippingRange.y;
		float parentBot = parentClipping.clippingOrigin.y + parentClipping.clippingRange.y;
		if (thisBot < parentBot && thisBot + clippingRange.height > parentBot) {
			clippingRange.height -= parentBot - thisBot;
			clippingRange.y = parentBot - clippingOrigin.y - localPoint.y;
			thisBot = parentBot;
			cross = true;
		}
		if (thisBot + clippingRange.height > parentBot + parentClipping.clippingRange.height && thisBot < parentBot + parentClipping.clippingRange.height) {
			clippingRange.height = parentBot + parentClipping.clippingRange.height - thisBot;
			cross = true;
		}
		if (cross == false) {
			if (thisBot > parentBot + parentClipping.clippingRange.height 
				|| thisBot + clippingRange.height < parentBot) {
				clippingRange.height = 0;
			}
		}
	}
	private GCameraClipping findParent()
	{
		// Starting from this object limits the search to strict ancestors and returns the nearest
		// one.
		Transform mParent = this.transform;
		while (mParent.parent != null) {
			GCameraClipping parentClipping = mParent.parent.GetComponent<GCameraClipping>();
			if (parentClipping != null) { return parentClipping; }
			mParent = mParent.parent;
		}
		return null;
	}
	private Rect getClipping()
	{
		// Gives the window relative to the origin; MidCenter with size (4, 2) yields x -2 and y
		// -1, centring the window on the origin.
		switch (clippingAlign) {
		case Align.TopLeft: return new Rect(-clippingSize.x * 0, -clippingSize.y * 1, clippingSize.x, clippingSize.y);
		case Align.TopCenter: return new Rect(-clippingSize.x * 0.5f, -clippingSize.y * 1, clippingSize.x, clippingSize.y);
		case Align.TopRight: return new Rect(-clippingSize.x * 1, -clippingSize.y * 1, clippingSize.x, clippingSize.y);
		case Align.MidLeft: return new Rect(-clippingSize.x * 0, -clippingSize.y * 0.5f, clippingSize.x, clippingSize.y);
		case Align.MidCenter: return new Rect(-clippingSize.x * 0.5f, -clippingSize.y * 0.5f, clippingSize.x, clippingSize.y);
		case Align.MidRight: return new Rect(-clippingSize.x * 1, -clippingSize.y * 0.5f, clippingSize.x, clippingSize.y);
		case Align.BotLeft: return new Rect(-clippingSize.x * 0, -clippingSize.y * 0, clippingSize.x, clippingSize.y);
		case Align.BotCenter: return new Rect(-clippingSize.x * 0.5f, -clippingSize.y * 0, clippingSize.x, clippingSize.y);
		case Align.BotRight: return new Rect(-clippingSize.x * 1, -clippingSize.y * 0, clippingSize.x, clippingSize.y);
		}
		// Reached only for an Align value outside the nine named ones and yields an empty range.
		return new Rect(0, 0, 0, 0);
	}
	private void OnDrawGizmosSelected()
	{
		// Nothing calls LateUpdate in edit mode, so the range is refreshed here before drawing,
		// which also creates the camera in the editor once a target is set.
		if (Application.isPlaying == false) {
			updateClipping();
		} 
		// Skips collapsed windows, such as one lying wholly outside its parent.
		if (clippingTarget == null || clippingRange.width <= 0 || clippingRange.height <= 0) { return; }
		Vector3 vx = clippingTarget.transform.right;
		Vector3 vy = clippingTarget.transform.up;
		Vector3 origin = transform.position + vx * clippingOrigin.x + vy * clippingOrigin.y;
		// Builds the corners on the target's axes, as the camera placement does, so the outline
		// shows the mixed range.
		Vector3 topLeft = origin + vx * clippingRange.x + vy * (clippingRange.y + clippingRange.height);
		Vector3 topRight = origin + vx * (clippingRange.x + clippingRange.width) + vy * (clippingRange.y + clippingRange.height);
		Vector3 botRight = origin + vx * (clippingRange.x + clippingRange.width) + vy * clippingRange.y;
		Vector3 botLeft = origin + vx * clippingRange.x + vy * clippingRange.y;
		Gizmos.color = editorDebugColor;
		Gizmos.DrawLine(topLeft, topRight);
		Gizmos.DrawLine(topRight, botRight);
		Gizmos.DrawLine(botRight, botLeft);
		Gizmos.DrawLine(botLeft, topLeft);
	}
	#endregion
}
