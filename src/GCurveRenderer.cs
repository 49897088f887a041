/*
 * Builds a flat ribbon mesh through a list of nodes, where each node gives a center point, an
 * angle and a width for one cross-section, with optional curved in-between rows, per-row colors
 * and UVs spread along the length. updateMesh rebuilds the whole mesh from nodes; Update calls it
 * every frame and OnDrawGizmosSelected calls it in edit mode. With Wave swing, Start snapshots the
 * nodes into cacheNodes and computes a start delay per node. Update then rewrites nodes each frame
 * as offsets from that snapshot, so nodes holds the animated state while cacheNodes keeps the rest
 * pose.
 */
using UnityEngine;
using System;

/// <summary>
/// 曲线渲染器
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class GCurveRenderer : MonoBehaviour {
	/// <summary>
	/// 用于渲染曲线的材质
	/// </summary>
	public Material renderMaterial;
	/// <summary>
	/// 曲线方案
	/// </summary>
	public Node[] nodes;
	/// <summary>
	/// 曲线的摆动类型
	/// </summary>
	public SwingType swingType;
	/// <summary>
	/// 起始结点保持不动
	/// </summary>
	public bool isStartNodeConstrained;
	/// <summary>
	/// 终端结点保持不动
	/// </summary>
	public bool isEndNodeConstrained;
	/// <summary>
	/// 动画周期（单位：秒）
	/// </summary>
	public float duration;
	/// <summary>
	/// 动画幅度（单位：像素）
	/// </summary>
	public float radius;

	/// <summary>
	/// 结点参数备份，用于摆动动画重置
	/// </summary>
	private Node[] cacheNodes;
	/// <summary>
	/// 摆动动画延迟
	/// </summary>
	private float[] nodesWaveDelay;
	/// <summary>
	/// 动画时间记数
	/// </summary>
	private float waveTimeCount;

	/// <summary>
	/// 曲线的UV偏移
	/// </summary>
	public Vector2 uvOffset = Vector2.zero;
	/// <summary>
	/// 曲线的UV尺寸
	/// </summary>
	public Vector2 uvSize = Vector2.one;

	/// <summary>
	/// 烘焙网格
	/// </summary>
	public void updateMesh() {
		// The material is reassigned on every rebuild, so a renderMaterial changed in the
		// inspector takes effect on the next call.
		getRenderer().sharedMaterial = renderMaterial;

		if(nodes == null || nodes.Length == 0) {
			return;
		}
		// Each node adds one row of two vertices, its left and right edge points, and every node
		// after the first also adds connectPointNumber in-between rows. Example: three nodes with
		// connectPointNumber 0, 2 and 1 give 2 + 6 + 4 = 12 vertices; the first node's
		// connectPointNumber is ignored.
		int size = 0;
		for (int i = 0; i < nodes.Length; i++) {
			if(i == 0) {
				size += 2;
			} else {
				size += 2 + nodes[i].connectPointNumber * 2;
			}
		}
		Vector3[] vertexArray = new Vector3[size];
		// centerPointIndex counts rows, not vertices, and row r occupies vertices 2r and 2r+1; the
		// last* values carry the previous node's edge points and color into the next iteration.
		int centerPointIndex = 0;
		Vector2 lastLeftPoint = Vector2.zero;
		Vector2 lastRightPoint = Vector2.zero;
		Color[] colorArray = new Color[vertexArray.Length];
		Color lastColor = Color.white;
		for (int i = 0; i < nodes.Length; i++) {
			// The cross-section is a segment of length lineWidth centered on the node and rotated
			// by lineAngle degrees about Z; at angle 0 it lies along the x axis.
			Quaternion rotation = Quaternion.Euler(0, 0, nodes[i].lineAngle);
			Vector2 left = new Vector2(-nodes[i].lineWidth * 0.5f, 0);
			left = rotation * left;
			left += nodes[i].position;

			Vector2 right = new Vector2(nodes[i].lineWidth * 0.5f, 0);
			right = rotation * right;
			right += nodes[i].position;

			Color color = nodes[i].color;

			if(i > 0) {
				for (int j = 0; j < nodes[i].connectPointNumber; j++) {
					// t stays strictly between 0 and 1 (for 2 points it is 1/3 and 2/3), so
					// in-between rows never duplicate the node rows on either side of them.
					float t = (float)(j + 1) / (nodes[i].connectPointNumber + 1);
					// Each edge gets its own quadratic Bezier from the previous edge point to the
					// current one. The control point sits at controlPoint's fraction of the way
					// along each axis, so (0.5, 0.5) keeps the edge straight and other values bend
					// it.
					Vector2 dis = left - lastLeftPoint;
					Vector2 curve = new Vector2(lastLeftPoint.x + dis.x * nodes[i].controlPoint.x, lastLeftPoint.y + dis.y * nodes[i].controlPoint.y);
					Vector3 leftPoint = bezier(lastLeftPoint, left, curve, t);
					dis = right - lastRightPoint;
					curve = new Vector2(lastRightPoint.x + dis.x * nodes[i].controlPoint.x, lastRightPoint.y + dis.y * nodes[i].controlPoint.y);
					Vector3 rightPoint = bezier(lastRightPoint, right, curve, t);
					placeVertex(vertexArray, centerPointIndex, leftPoint, rightPoint, colorArray, Color.Lerp(lastColor, color, t));
					centerPointIndex++;
				}
			}

			// The node's own row is placed after its in-between rows, which keeps rows in order
			// along the curve.
			placeVertex(vertexArray, centerPointIndex, left, right, colorArray, color);
			centerPointIndex++;

			lastLeftPoint = left;
			lastRightPoint = right;
			lastColor = color;
		}
		// Rows form a strip of quads with two triangles each, giving (vertices - 2) triangles.
		// Because placeVertex swaps sides on odd rows, the pattern repeats every two quads (4
		// vertices, 12 indices). With rows (L0,R0),(R1,L1),(L2,R2) the triangles are R1-R0-L0,
		// L1-R1-L0, R2-R1-L1 and L2-R2-L1, all with the same winding. When the quad count is odd,
		// the loop stops halfway through the last block.
		int[] triangles = new int[(vertexArray.Length - 2) * 3];
		for (int i = 0; i < triangles.Length; i++) {
			int vi = i / 12;
			switch(i % 12) {
			case 0: triangles[i] = 2 + vi * 4; break;
			case 1: triangles[i] = 1 + vi * 4; break;
			case 2: triangles[i] = 0 + vi * 4; break;
			case 3: triangles[i] = 3 + vi * 4; break;
			case 4: triangles[i] = 2 + vi * 4; break;
			case 5: triangles[i] = 0 + vi * 4; break;
			case 6: triangles[i] = 5 + vi * 4; break;
			case 7: triangles[i] = 2 + vi * 4; break;
			case 8: triangles[i] = 3 + vi * 4; break;
			case 9: triangles[i] = 4 + vi * 4; break;
			case 10: triangles[i] = 5 + vi * 4; break;
			case 11: triangles[i] = 3 + vi * 4; break;
			}
		}
		Vector2[] uvArray = new Vector2[vertexArray.Length];

		float uleft = uvOffset.x;
		float uright = uvOffset.x + uvSize.x;
		float vbottom = uvOffset.y;
		float vtop = uvOffset.y + uvSize.y;
		// V is split evenly over the rows. Example: with uvOffset.y 0, uvSize.y 1 and 5 rows, the
		// rows get v = 0, 0.25, 0.5, 0.75 and 1. The last row is set to vtop directly rather than
		// computed.
		float vspace = uvSize.y / (uvArray.Length / 2 - 1);

		for(int i = 0; i < uvArray.Length; i++) {
			int vi = i / 2;
			float cv = vi == uvArray.Length / 2 - 1 ? vtop : vbottom + vi * vspace;
			// u is chosen per side rather than per array slot, which undoes placeVertex's swap, so
			// the left edge always gets uleft and the right edge uright.
			if(vi % 2 == 0) {
				uvArray[i] = new Vector2(i % 2 == 0 ? uleft : uright, cv);
			} else {
				uvArray[i] = new Vector2(i % 2 == 0 ? uright : uleft, cv);
			}
		}
		/////////设置Mesh
		MeshFilter filter = getFilter();
		Mesh mesh;
		// In edit mode the shared mesh is used and only created when missing; in play mode
		// MeshFilter.mesh is used, which gives this object its own mesh instance.
		if(!Application.isPlaying) {
			if(filter.sharedMesh == null) {
				mesh = new Mesh();
				filter.sharedMesh = mesh;
			} else {
				mesh = filter.sharedMesh;
			}
		} else {
			if(filter.mesh == null) {
				mesh = new Mesh();
				filter.mesh = mesh;
			} else {
				mesh = filter.mesh;
			}
		}

		// Clearing first lets the new vertex array be shorter than the old one without the old
		// triangle indices pointing past its end.
		mesh.Clear();
		mesh.vertices = vertexArray;
		mesh.uv = uvArray;
		mesh.colors = colorArray;
		mesh.triangles = triangles;
	}
	
	/// <summary>
	/// Swing setup runs only here, so later changes to swingType or nodes do not recompute
	/// cacheNodes or the delays.
	/// </summary>
	void Start() {
		startSwing();
	}

	void Update() {
		switch(swingType) {
		case SwingType.None:
			break;
		case SwingType.Wave:
			// Every node reads its rest values from cacheNodes, never from nodes, so offsets do
			// not pile up from frame to frame.
			waveTimeCount += Time.deltaTime;
			for (int i = 0; i < nodes.Length; i++) {
				if(isStartNodeConstrained && i == 0) {
					continue;
				}
				if(isEndNodeConstrained && i == nodes.Length - 1) {
					continue;
				}
				if(waveTimeCount < nodesWaveDelay[i]) {
					continue;
				}
				// Each node starts moving only after its delay and then repeats a cycle of
				// duration seconds, displaced along its own cross-section line.
				float wave = simpleHarmonicMotion(radius, (waveTimeCount - nodesWaveDelay[i]) % duration / duration);
				Vector2 direction = Quaternion.Euler(0, 0, cacheNodes[i].lineAngle) * Vector2.right;
				nodes[i].position = cacheNodes[i].position + direction * wave;
				// The tilt is the angle whose tangent is the displacement over the rest distance
				// to the previous node; for example, wave 3 and distance 4 give about -36.9
				// degrees. Node 0 has no previous node, so its distance is 0 and its angle stays
				// unchanged.
				float distance = i > 0 ? Vector2.Distance(cacheNodes[i].position, cacheNodes[i - 1].position) : 0;
				float angle = distance <= 0 ? 0 : -Mathf.Atan2(wave, distance) * Mathf.Rad2Deg;
				nodes[i].lineAngle = cacheNodes[i].lineAngle + angle;
			}
			break;
		}

		// The mesh is rebuilt every frame, including when swingType is None.
		updateMesh();
	}

	/// <summary>
	/// 开始摆动动画
	/// </summary>
	private void startSwing() {
		switch(swingType) {
		case SwingType.None:
			break;
		case SwingType.Wave:
			recordCacheNodes();
			nodesWaveDelay = new float[nodes.Length];
			// Delays grow along the node chain: node 0 gets 0, and node i gets duration times the
			// fraction of the total chain length reached at it. Example: segment lengths 10 and 30
			// with duration 2 give delays 0, 0.5 and 2, so the wave reaches the last node one
			// period after the first.
			float Total = 0;
			for (int i = 1; i < nodes.Length; i++) {
				Total += Vector2.Distance(nodes[i].position, nodes[i - 1].position);
			}
			float Count = 0;
			for (int i = 1; i < nodesWaveDelay.Length; i++) {
				Count += duration * (Vector2.Distance(nodes[i].position, nodes[i - 1].position) / Total);
				nodesWaveDelay[i] = Count;
			}
			waveTimeCount = 0;
			break;
		}
	}
	private void recordCacheNodes() {
		// Node is a class, so each entry is copied field by field into a new Node; copying only
		// the references would make the snapshot move along with the animated nodes.
		cacheNodes = new Node[nodes.Length];
		
		for (int i = 0; i < cacheNodes.Length; i++) {
			cacheNodes[i] = new Node();
			cacheNodes[i].position = nodes[i].position;
			cacheNodes[i].lineAngle = nodes[i].lineAngle;
			cacheNodes[i].lineWidth = nodes[i].lineWidth;
			cacheNodes[i].color = nodes[i].color;
			cacheNodes[i].connectPointNumber = nodes[i].connectPointNumber;
			cacheNodes[i].controlPoint = nodes[i].controlPoint;
		}
	}
	private void resumeCacheNodes() {
		// Replaces nodes with fresh copies of the snapshot, restoring the rest pose without
		// sharing Node instances with cacheNodes.
		nodes = new Node[cacheNodes.Length];
		
		for (int i = 0; i < nodes.Length; i++) {
			nodes[i] = new Node();
			nodes[i].position = cacheNodes[i].position;
			nodes[i].lineAngle = cacheNodes[i].lineAngle;
			nodes[i].lineWidth = cacheNodes[i].lineWidth;
			nodes[i].color = cacheNodes[i].color;
			nodes[i].connectPointNumber = cacheNodes[i].connectPointNumber;
			nodes[i].controlPoint = cacheNodes[i].controlPoint;
		}
	}


	private void placeVertex(Vector3[] array, int centerPointIndex, Vector3 left, Vector3 right, Color[] colorArray, Color color) {
		// Even rows store left then right, and odd rows store right then left; the triangle and UV
		// loops in updateMesh both depend on this alternation. Both vertices of a row get the same
		// color.
		bool direction = centerPointIndex % 2 == 0;
		array[centerPointIndex * 2] = direction ? left : right;
		array[centerPointIndex * 2 + 1] = direction ? right : left;

		colorArray[centerPointIndex * 2] = color;
		colorArray[centerPointIndex * 2 + 1] = color;
	}
	
	
	// B(t) = (1 - t)^2 P0 + 2t(1 - t) Pc + t^2 P2, 0 < t < 1
	private Vector3 bezier(Vector2 from, Vector2 to, Vector2 curve, float t) {
		// The sum is a Vector2, widened to a Vector3 with z 0.
		return Mathf.Pow(1 - t, 2) * from + 2 * t * (1 - t) * curve + Mathf.Pow(t, 2) * to;
	}
	
	
	/// <summary>
	/// The motion is piecewise linear over one cycle t in [0, 1]. It goes from 0 to -amplitude at t
	/// 0.25, back to 0 at 0.5, to +amplitude at 0.75 and back to 0 at 1. Example: t 0.375 gives
	/// -amplitude/2.
	/// </summary>
	private float simpleHarmonicMotion(float amplitude, float t) {
		t = Mathf.Clamp01(t);
		if(t <= 0.25f) {
			return -amplitude * (t / 0.25f);
		} else if(t <= 0.5f) {
			return -amplitude + amplitude * ((t - 0.25f) / 0.25f);
		} else if(t <= 0.75f) {
			return amplitude * ((t - 0.5f) / 0.25f);
		} else {
			return amplitude - amplitude * ((t - 0.75f) / 0.25f);
		}
	}
	
	private MeshFilter getFilter() {
		return GetComponent<MeshFilter>();
	}
	
	private MeshRenderer getRenderer() {
		MeshRenderer render = GetComponent<MeshRenderer>();
		// A material is filled in only when the renderer has none; updateMesh then sets
		// sharedMaterial regardless.
		if(render.sharedMaterial == null) {
			render.sharedMaterial = renderMaterial;
		}
		return render;
	}


	void OnDrawGizmosSelected() {
		// Outside play mode the mesh is rebuilt here while the object is selected, so node edits
		// show up in the scene view.
		if(!Application.isPlaying) {
			updateMesh();
		}
		if(nodes == null) {
			return;
		}

		Gizmos.color = Color.red;
		for (int i = 0; i < nodes.Length; i++) {
			// Node positions are local to this object, hence TransformPoint; the sphere radius of
			// 5 is in world units.
			Gizmos.DrawSphere(transform.TransformPoint(nodes[i].position), 5f);
		}
	}




	/// <summary>
	/// Node is a reference type, so any independent copy, as in recordCacheNodes and
	/// resumeCacheNodes, has to copy each field.
	/// </summary>
	[Serializable]
	public class Node {
		/// <summary>
		/// 结点位置偏移，以此物体中心作为原点
		/// </summary>
		public Vector2 position;
		/// <summary>
		/// 以结点位置为基础的角度偏移
		/// </summary>
		public float lineAngle;
		/// <summary>
		/// 宽度
		/// </summary>
		public float lineWidth;
		/// <summary>
		/// 颜色
		/// </summary>
		public Color color;
		/// <summary>
		/// 结点的连接点
		/// </summary>
		public int connectPointNumber;
		/// <summary>
		/// 控制点的位置，0~1之间
		/// </summary>
		public Vector2 controlPoint;
	}

	/// <summary>
	/// 曲线摆动的类型
	/// </summary>
	public enum SwingType {
		None,
		Wave,
	}
}
