// Stand-in for Unity (UnityEngine): the player loop. Engine is stand-in only: the host and the tests
// step frames with it and press, move and release the pointer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal class Pending { public MonoBehaviour owner; public string method; public float time; }
		internal static readonly List<GameObject> allObjects = new List<GameObject>();
		internal static readonly List<Pending> invokes = new List<Pending>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> messageCache = new Dictionary<string, MethodInfo>();
		static float fixedAccumulator;
		internal static string pendingScene;

		// the host builds the named scene's objects here
		public static Action<string> sceneBuilder;
		public static string currentScene { get; private set; }
		public static int exceptions { get; private set; }
		public const float frameTime = 1f / 30f;

		public static void Frame(float dt = frameTime)
		{
			Time.Advance(dt);
			List<MonoBehaviour> list = Running();
			foreach (MonoBehaviour b in list)
			{
				if (!b.m_Started && Live(b))
				{
					b.m_Started = true;
					if (Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
				}
			}
			fixedAccumulator += dt;
			// Fixed steps are not capped: a large dt runs as many FixedUpdate passes as fit, where
			// Unity limits them with Time.maximumDeltaTime.
			while (fixedAccumulator >= Time.fixedDeltaTime)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				foreach (MonoBehaviour b in Running()) Call(b, "FixedUpdate");
			}
			foreach (MonoBehaviour b in list) if (b.m_Started && Live(b)) Call(b, "Update");
			foreach (Coroutine co in coroutines.ToArray()) StepCoroutine(co);
			coroutines.RemoveAll(co => co.m_Done);
			foreach (Pending p in invokes.Where(p => p.time <= Time.time).ToArray())
			{
				invokes.Remove(p);
				if (p.owner != null) Invoke(p.owner, FindMessage(p.owner.GetType(), p.method, null), null);
			}
			foreach (MonoBehaviour b in list) if (b.m_Started && Live(b)) Call(b, "LateUpdate");
			foreach (var d in destroyQueue.Where(d => d.Value <= Time.time).ToArray())
			{
				destroyQueue.Remove(d);
				DestroyNow(d.Key);
			}
			if (pendingScene != null) LoadScene();
			Input.EndFrame();
			Time.frameCount++;
		}

		public static void Run(float seconds, float dt = frameTime)
		{
			for (float t = 0; t < seconds - 1e-4f; t += dt) Frame(dt);
		}

		public static void Press(float x, float y) { Input.Set(x, y, true); }
		public static void Move(float x, float y) { Input.Set(x, y, Input.GetMouseButton(0)); }
		public static void Release(float x, float y) { Input.Set(x, y, false); }

		// press, hold two frames, release and let three frames pass: a tap or a click on the screen point
		public static void Tap(Vector2 screen)
		{
			Press(screen.x, screen.y);
			Frame();
			Frame();
			Release(screen.x, screen.y);
			Frame();
			Frame();
			Frame();
		}

		// stand-in only: takes a built object out of the scene, as an asset that Resources.Load hands out
		public static void RegisterAsset(string path, GameObject asset)
		{
			foreach (Transform t in asset.GetComponentsInChildren<Transform>(true)) allObjects.Remove(t.gameObject);
			Resources.registered[path] = asset;
		}

		// back to an empty world with a fresh clock
		public static void Reset()
		{
			foreach (GameObject go in allObjects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			allObjects.Clear();
			invokes.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			pendingScene = null;
			currentScene = null;
			fixedAccumulator = 0;
			exceptions = 0;
			Time.Reset();
			Input.Reset();
		}

		public static IEnumerable<GameObject> rootObjects { get { return allObjects.Where(g => !g.m_Destroyed && g.transform.parent == null).ToArray(); } }

		public static GameObject Find(string name)
		{
			// An inactive object of that name is returned when no active one exists, while Unity's
			// GameObject.Find returns only active objects.
			return allObjects.FirstOrDefault(g => !g.m_Destroyed && g.name == name && g.activeInHierarchy)
				?? allObjects.FirstOrDefault(g => !g.m_Destroyed && g.name == name);
		}

		static void LoadScene()
		{
			string name = pendingScene;
			pendingScene = null;
			foreach (GameObject go in rootObjects) if (!go.m_DontDestroy) DestroyNow(go);
			destroyQueue.RemoveAll(d => d.Key.m_Destroyed);
			currentScene = name;
			sceneBuilder?.Invoke(name);
		}

		static bool Live(MonoBehaviour b) { return !b.m_Destroyed && b.enabled && b.gameObject.activeInHierarchy; }

		static List<MonoBehaviour> Running()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in allObjects.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.m_Components) if (c is MonoBehaviour b && b.m_Awake && Live(b)) list.Add(b);
			}
			return list;
		}

		internal static void Awaken(Component c)
		{
			if (c.m_Awake || c.m_Destroyed) return;
			c.m_Awake = true;
			Call(c, "Awake");
			if (c is Behaviour b && b.enabled && !c.m_Destroyed && c.gameObject.activeInHierarchy) Call(c, "OnEnable");
		}

		internal static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!c.m_Awake) Awaken(c);
				else if (c is Behaviour b && b.enabled) Call(c, "OnEnable");
			}
			foreach (Transform child in go.transform.m_Children.ToArray()) if (child.gameObject.m_ActiveSelf) Activate(child.gameObject);
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is Behaviour b && b.enabled && c.m_Awake) Call(c, "OnDisable");
				if (c is MonoBehaviour m) StopCoroutines(m);
			}
			foreach (Transform child in go.transform.m_Children.ToArray()) if (child.gameObject.m_ActiveSelf) Deactivate(child.gameObject);
		}

		internal static void QueueDestroy(Object obj, float t) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) Deactivate(go);
				DestroyTree(go);
				if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
				go.transform.m_Parent = null;
			}
			else if (obj is Component c)
			{
				// Destroying a Transform here destroys its whole GameObject, while Unity refuses
				// to destroy a Transform and logs an error.
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				if (c is Behaviour b && b.enabled && c.m_Awake && c.gameObject.activeInHierarchy) Call(c, "OnDisable");
				if (c is MonoBehaviour m) StopCoroutines(m);
				if (c.m_Awake) Call(c, "OnDestroy");
				c.m_Destroyed = true;
				c.gameObject.m_Components.Remove(c);
			}
			else obj.m_Destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go.transform.m_Children.ToArray()) DestroyTree(child.gameObject);
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour m) StopCoroutines(m);
				if (c.m_Awake && !(c is Transform)) Call(c, "OnDestroy");
				c.m_Destroyed = true;
			}
			go.m_Destroyed = true;
			allObjects.Remove(go);
		}

		internal static MethodInfo FindMessage(Type type, string name, object value)
		{
			string key = type.FullName + ":" + name + ":" + (value == null ? "" : value.GetType().FullName);
			if (messageCache.TryGetValue(key, out MethodInfo found)) return found;
			MethodInfo none = null, one = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 && none == null) none = m;
					else if (ps.Length == 1 && one == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) one = m;
				}
			}
			found = value == null ? none ?? one : one ?? none;
			messageCache[key] = found;
			return found;
		}

		internal static object Call(Component c, string name)
		{
			MethodInfo m = FindMessage(c.GetType(), name, null);
			return m == null || m.GetParameters().Length != 0 ? null : Invoke(c, m, null);
		}

		internal static object Invoke(object target, MethodInfo m, object[] args)
		{
			if (m == null) return null;
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				exceptions++;
				Debug.LogError(e.InnerException);
				return null;
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { m_Owner = owner };
			if (routine == null) { co.m_Done = true; return co; }
			co.m_Stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in coroutines) if (co.m_Owner == (object)owner) co.m_Done = true;
		}

		static void StepCoroutine(Coroutine co)
		{
			if (co.m_Done) return;
			if (co.m_Owner.m_Destroyed) { co.m_Done = true; return; }
			if (co.m_Wait is Coroutine inner && !inner.m_Done) return;
			if (co.m_Wait is float until && Time.time < until - 1e-5f) return;
			Advance(co);
		}

		static void Advance(Coroutine co)
		{
			while (!co.m_Done)
			{
				IEnumerator top = co.m_Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { exceptions++; Debug.LogError(e); co.m_Done = true; return; }
				if (!more)
				{
					co.m_Stack.Pop();
					if (co.m_Stack.Count == 0) co.m_Done = true;
					continue;
				}
				object cur = top.Current;
				co.m_Wait = null;
				if (cur is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
				if (cur is WaitForSeconds w) co.m_Wait = Time.time + w.m_Seconds;
				else if (cur is Coroutine c) co.m_Wait = c;
				return;
			}
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		static float s_Realtime;
		// Unity refuses this in a MonoBehaviour's constructor: call it in Awake or Start
		public static float realtimeSinceStartup { get { if (GameObject.s_Constructing != null) throw new InvalidOperationException("realtimeSinceStartup is not allowed to be called from a MonoBehaviour constructor"); return s_Realtime; } private set { s_Realtime = value; } }
		/// <summary>
		/// This is the total game time and is not reset when a scene loads, unlike Unity, where it
		/// counts from the last scene load.
		/// </summary>
		public static float timeSinceLevelLoad { get { return time; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1;
		public static int frameCount { get; internal set; }
		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
			// Real time here advances only by the dt given to each frame, not by the wall clock as
			// in Unity.
			realtimeSinceStartup += dt;
		}
		internal static void Reset() { time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0; timeScale = 1; frameCount = 0; }
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	// desktop: the mouse; the host sets it through Engine.Press/Move/Release
	public static class Input
	{
		static bool held, down, up, back;
		public static float scrollWheel;
		public static Vector3 mousePosition { get; private set; }
		/// <summary>
		/// No touches are ever reported in this stub; only the mouse is simulated.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { throw new ArgumentOutOfRangeException(nameof(index)); }
		public static bool GetMouseButton(int button) { return button == 0 && held; }
		public static bool GetMouseButtonDown(int button) { return button == 0 ? down : button == 1 && back; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
		/// <summary>
		/// Every key, including Escape, always reads as not pressed, unlike Unity; the back key
		/// comes only through PressBack.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) { return false; }
		// stand-in only: the back key, which the editor's play mode takes from the right mouse button
		public static void PressBack() { back = true; }
		public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? scrollWheel : 0; }
		internal static void Set(float x, float y, bool button)
		{
			mousePosition = new Vector3(x, y, 0);
			if (button && !held) down = true;
			if (!button && held) up = true;
			held = button;
		}
		internal static void EndFrame() { down = up = back = false; scrollWheel = 0; }
		internal static void Reset() { held = false; EndFrame(); mousePosition = Vector3.zero; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 160;
		public static bool fullScreen { get; set; } = true;
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WP8Player = 21 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public static class Application
	{
		// played as in the editor's play mode on a desktop (mouse; right click is the back key), outside the editor itself
		public static RuntimePlatform platform { get { return RuntimePlatform.WindowsEditor; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool quitRequested { get; private set; }
		public static void Quit() { quitRequested = true; }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>
		/// Any name is accepted and loaded at the end of the current Frame through sceneBuilder,
		/// while Unity refuses a scene that is not in the build.
		/// </summary>
		public static void LoadScene(string sceneName) { Engine.pendingScene = sceneName; }
	}
}
