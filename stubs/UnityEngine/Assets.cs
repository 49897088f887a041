// Stand-in for Unity (UnityEngine): PlayerPrefs in a file, Resources, and the asset and renderer
// components, which store what is set and answer from it. Nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string m_Path = Path.Combine(Path.GetTempPath(), "elementalcraft-prefs.json");
		// stand-in only: the file the save is kept in
		public static string path
		{
			get { return m_Path; }
			// Changing the path drops the values held in memory, including any set since the last
			// Save; they are read again from the new file on the next call.
			set { m_Path = value; values = null; }
		}
		static Dictionary<string, string> Values()
		{
			if (values == null)
				values = File.Exists(m_Path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(m_Path)) : new Dictionary<string, string>();
			return values;
		}
		public static string GetString(string key, string defaultValue = "") { return Values().TryGetValue(key, out string v) ? v : defaultValue; }
		public static void SetString(string key, string value) { Values()[key] = value; }
		public static bool HasKey(string key) { return Values().ContainsKey(key); }
		public static void Save() { File.WriteAllText(m_Path, JsonSerializer.Serialize(Values())); }
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		// stand-in only: where text assets are read from, and the objects the host puts together
		public static string root = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources");
		public static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		public static Func<string, Object> placeholder;

		public static Object Load(string path)
		{
			if (registered.TryGetValue(path, out Object o) && o) return o;
			foreach (string ext in new[] { ".json", ".txt", ".bytes" })
			{
				string file = Path.Combine(root, path + ext);
				if (File.Exists(file)) return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
			}
			// When no registered object or file matches, this stub hands the path to placeholder
			// and returns whatever it gives, while Unity's Resources.Load returns null.
			return placeholder?.Invoke(path);
		}
		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public class AudioClip : Object
	{
		public float length { get; set; } = 1;
	}

	public class AudioSource : Behaviour
	{
		float m_StartTime = float.MinValue;
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1;
		public bool playOnAwake { get; set; }
		public bool isPlaying { get { return clip != null && m_StartTime > float.MinValue && (loop || Time.time - m_StartTime < clip.length); } }
		public void Play() { m_StartTime = Time.time; }
		public void Stop() { m_StartTime = float.MinValue; }
	}

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1;
	}

	public class AnimationState
	{
		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
	}

	public class Animation : Behaviour
	{
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public string playing { get; private set; }
		public AnimationState this[string name] { get { return states.TryGetValue(name, out AnimationState s) ? s : null; } }
		public void AddClip(AnimationClip clip, string name) { states[name] = new AnimationState { clip = clip, name = name }; }
		public bool Play(string animation) { playing = animation; return states.ContainsKey(animation); }
		public void CrossFade(string animation, float fadeLength) { playing = animation; }
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Clear() { }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; private set; }
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
		public void RecalculateNormals() { }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = vertices[0], max = vertices[0];
			foreach (Vector3 v in vertices)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
		/// <summary>
		/// The getter returns the same mesh as sharedMesh and only creates one when there is none,
		/// while Unity's mesh getter gives the filter its own copy of the shared mesh.
		/// </summary>
		public Mesh mesh { get { return m_Mesh ?? (m_Mesh = new Mesh()); } set { m_Mesh = value; } }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader in this stub, while Unity's Shader.Find returns null for a
		/// shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture2D : Texture
	{
		readonly Color[] pixels;
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}
		public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
		public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
		public void Apply() { }
	}

	public class Material : Object
	{
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Color color { get; set; } = Color.white;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; color = source.color; }
	}

	public class Renderer : Component
	{
		Material m_Material;
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }
		/// <summary>
		/// The getter returns the same material as sharedMaterial, so a change through it reaches
		/// every renderer that shares it, while Unity's material getter gives this renderer its own
		/// copy.
		/// </summary>
		public Material material { get { return m_Material; } set { m_Material = value; } }
	}

	public class MeshRenderer : Renderer { }
	public class TrailRenderer : Renderer { }

	public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

	public struct CharacterInfo
	{
		public int advance { get; set; }
		public int minY { get; set; }
		public int maxY { get; set; }
	}

	// fixed metrics: a wide (CJK) character advances a full size, others 0.6 of it
	public class Font : Object
	{
		/// <summary>
		/// Every character is reported as present, while Unity returns false for a character that
		/// is not yet in the font texture.
		/// </summary>
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			int advance = ch >= 0x2E80 ? size : (int)Math.Round(size * 0.6f);
			info = new CharacterInfo { advance = advance, minY = -size / 5, maxY = size * 4 / 5 };
			return true;
		}
		public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public float characterSize { get; set; } = 1;
		public TextAnchor anchor { get; set; }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public static class GUI
	{
		public static Color color { get; set; }
		public static void DrawTexture(Rect position, Texture image) { }
	}

	public static class RenderSettings
	{
		public static Material skybox { get; set; }
	}

	public static class DynamicGI
	{
		public static void UpdateEnvironment() { }
	}

	// a device: the host types the text (stand-in only: Type) and it is done
	public class TouchScreenKeyboard
	{
		public static TouchScreenKeyboard current { get; private set; }
		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get; private set; }
		public bool wasCanceled { get; private set; }
		public static TouchScreenKeyboard Open(string text) { return current = new TouchScreenKeyboard { text = text, active = true }; }
		public static void Type(string text)
		{
			if (current == null) return;
			current.text = text;
			current.done = true;
			current.active = false;
		}
	}
}
