// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement): plain objects, components,
// message methods called by reflection, one scene, fonts that know their glyphs. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public enum KeyCode { None, F8 }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum FilterMode { Point, Bilinear, Trilinear }

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public static class Mathf
	{
		public static float Abs(float value) { return Math.Abs(value); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
		public static float Max(float a, float b) { return Math.Max(a, b); }
	}

	public class Object
	{
		public virtual string name { get; set; }
		/// <summary>
		/// Destroy runs at once here, sending OnDestroy and detaching the object immediately,
		/// whereas Unity defers destruction to the end of the frame. Object also has no overloaded
		/// ==, so a destroyed object still compares unequal to null, unlike in Unity.
		/// </summary>
		public static void Destroy(Object obj) { if (obj != null) obj.Destroyed(); }
		internal virtual void Destroyed() {}
		/// <summary>
		/// Does nothing in this stub, whereas Unity keeps the object alive across scene loads; here
		/// LoadScene destroys nothing anyway.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) {}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> All = new List<GameObject>();
		private readonly List<Component> components = new List<Component>();
		private bool active = true;
		public readonly Transform transform;
		public GameObject(string name) { this.name = name; transform = new Transform(this); All.Add(this); }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		/// <summary>
		/// Deactivating sends no OnDisable here, unlike Unity.
		/// </summary>
		public void SetActive(bool value)
		{
			bool was = activeInHierarchy;
			active = value;
			if (!was && activeInHierarchy) foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>(false)) behaviour.Send("OnEnable");
		}
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			MonoBehaviour behaviour = component as MonoBehaviour;
			// Awake is sent even when the object is inactive, whereas Unity postpones Awake until
			// the object becomes active.
			if (behaviour != null) { behaviour.Send("Awake"); if (activeInHierarchy) behaviour.Send("OnEnable"); }
			return component;
		}
		public T GetComponent<T>() where T : class
		{
			foreach (Component component in components) if (component is T) return component as T;
			return null;
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
		{
			List<T> found = new List<T>();
			Collect(found, includeInactive);
			return found.ToArray();
		}
		private void Collect<T>(List<T> found, bool includeInactive) where T : class
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component component in components) if (component is T) found.Add(component as T);
			foreach (Transform child in transform.children.ToArray()) child.gameObject.Collect(found, includeInactive);
		}
		public T GetComponentInParent<T>() where T : class
		{
			for (Transform node = transform; node != null; node = node.parent) { T component = node.gameObject.GetComponent<T>(); if (component != null) return component; }
			return null;
		}
		internal List<Component> Components { get { return components; } }
		internal void Remove(Component component) { components.Remove(component); }
		internal override void Destroyed()
		{
			foreach (Transform child in transform.children.ToArray()) child.gameObject.Destroyed();
			foreach (Component component in components.ToArray()) component.Destroyed();
			transform.parent = null;
			All.Remove(this);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() where T : class { return gameObject.GetComponentInParent<T>(); }
		internal override void Destroyed() { gameObject.Remove(this); }
	}

	public sealed class Transform : Component
	{
		private Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localScale = Vector3.one;
		internal Transform(GameObject owner) { gameObject = owner; }
		public Transform parent
		{
			get { return parentTransform; }
			set { if (parentTransform != null) parentTransform.children.Remove(this); parentTransform = value; if (value != null) value.children.Add(this); }
		}
		public Vector3 lossyScale
		{
			get { Vector3 scale = parent == null ? Vector3.one : parent.lossyScale; return new Vector3(scale.x * localScale.x, scale.y * localScale.y, scale.z * localScale.z); }
		}
	}

	public class Behaviour : Component {}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
		/// <summary>
		/// An exception from a message reaches the caller and aborts the rest of the frame, whereas
		/// Unity logs it and goes on with the next behaviour. There is also no enabled flag, so
		/// every behaviour on an active object gets messages.
		/// </summary>
		internal void Send(string message)
		{
			for (Type type = GetType(); type != null; type = type.BaseType)
			{
				MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method == null) continue;
				try { method.Invoke(this, null); }
				catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
				return;
			}
		}
		internal override void Destroyed() { Send("OnDestroy"); base.Destroyed(); }
	}

	// The host's frame: Start once for new behaviours, then Update and LateUpdate, with the keys pressed in it.
	public static class Frame
	{
		public static void Run(params KeyCode[] pressed)
		{
			Input.pressed.UnionWith(pressed);
			try
			{
				foreach (MonoBehaviour behaviour in Live()) if (!behaviour.started) { behaviour.started = true; behaviour.Send("Start"); }
				foreach (MonoBehaviour behaviour in Live()) behaviour.Send("Update");
				foreach (MonoBehaviour behaviour in Live()) behaviour.Send("LateUpdate");
			}
			finally { Input.pressed.Clear(); }
		}
		private static List<MonoBehaviour> Live()
		{
			List<MonoBehaviour> live = new List<MonoBehaviour>();
			foreach (GameObject obj in GameObject.All.ToArray()) if (obj.activeInHierarchy) foreach (Component component in obj.Components.ToArray()) if (component is MonoBehaviour) live.Add((MonoBehaviour)component);
			return live;
		}
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
	}

	public class Renderer : Component { public Material sharedMaterial; }
	public sealed class MeshRenderer : Renderer {}

	public sealed class TextMesh : Component
	{
		public string text { get; set; }
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public float characterSize = 1;
	}

	public sealed class Shader : Object {}
	public class Texture : Object { public FilterMode filterMode = FilterMode.Bilinear; }

	public sealed class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { CopyPropertiesFromMaterial(source); }
		public void CopyPropertiesFromMaterial(Material source) { shader = source.shader; mainTexture = source.mainTexture; }
	}

	public struct CharacterInfo { public int advance, glyphWidth, glyphHeight, minY, maxY; }

	// A game font holds printable ASCII; a dynamic font has every character and grows its atlas on request.
	public sealed class Font : Object
	{
		public static event Action<Font> textureRebuilt;
		private readonly HashSet<string> requested = new HashSet<string>();
		public readonly bool dynamic;
		public readonly int fontSize;
		public Material material = new Material(new Shader()) { mainTexture = new Texture() };
		public Font(string name) { this.name = name; }
		private Font(string name, int size) { this.name = name; fontSize = size; dynamic = true; }
		public static string[] GetOSInstalledFontNames()
		{
			List<string> names = new List<string>();
			try
			{
				using (Process process = Process.Start(new ProcessStartInfo("fc-list", ": family") { RedirectStandardOutput = true, UseShellExecute = false }))
				{
					foreach (string line in process.StandardOutput.ReadToEnd().Split('\n'))
						foreach (string family in line.Split(',')) if (family.Trim().Length != 0 && !names.Contains(family.Trim())) names.Add(family.Trim());
					process.WaitForExit();
				}
			}
			catch (Exception) {}
			return names.ToArray();
		}
		public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname, size); }
		private bool Has(char ch) { return dynamic || (ch >= ' ' && ch <= '~'); }
		public void RequestCharactersInTexture(string characters, int size, FontStyle style)
		{
			if (!dynamic) return;
			bool gained = false;
			foreach (char ch in characters) gained |= requested.Add(ch + "|" + size + "|" + style);
			if (!gained) return;
			material.mainTexture = new Texture();
			if (textureRebuilt != null) textureRebuilt(this);
		}
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			info = new CharacterInfo();
			if (!Has(ch)) return false;
			// Every character of a dynamic font reports true here even if it was never requested,
			// unlike Unity, which needs RequestCharactersInTexture first. The metrics are
			// synthetic: with size 0 and fontSize 32, 'A' gets advance 16, minY -6 and maxY 26.
			if (size <= 0) size = fontSize > 0 ? fontSize : 16;
			info.advance = info.glyphWidth = ch > 127 ? size : (size + 1) / 2;
			info.glyphHeight = size;
			info.minY = -size / 5;
			info.maxY = size - size / 5;
			return true;
		}
	}

	// A placeholder bundle: Unity's format is not read; every font asset asked for is a dynamic font of that name.
	public sealed class AssetBundle : Object
	{
		private readonly List<Font> loaded = new List<Font>();
		public static AssetBundle LoadFromFile(string path) { return File.Exists(path) ? new AssetBundle { name = path } : null; }
		public T LoadAsset<T>(string name) where T : Object
		{
			if (typeof(T) != typeof(Font)) return null;
			Font font = Font.CreateDynamicFontFromOSFont(name, 32);
			loaded.Add(font);
			return font as T;
		}
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (Font font in loaded) Destroy(font);
			loaded.Clear();
		}
	}

	public class GUIStyle
	{
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public GUIStyle() {}
		public GUIStyle(GUIStyle other) { font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; }
	}

	public sealed class GUISkin : Object
	{
		public Font font;
		public GUIStyle label = new GUIStyle(), button = new GUIStyle(), toggle = new GUIStyle(), window = new GUIStyle();
	}

	public sealed class GUILayoutOption {}

	// Controls are not drawn; each one's text and style is kept in Shown, for the host to read.
	public static class GUI
	{
		public delegate void WindowFunction(int id);
		public static GUISkin skin = new GUISkin();
		public static readonly List<KeyValuePair<string, GUIStyle>> Shown = new List<KeyValuePair<string, GUIStyle>>();
		internal static void Show(string text, GUIStyle style) { Shown.Add(new KeyValuePair<string, GUIStyle>(text, style)); }
		public static void Label(Rect position, string text, GUIStyle style) { Show(text, style); }
	}

	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { Label(text, GUI.skin.label, options); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Show(text, style); }
		public static bool Button(string text, params GUILayoutOption[] options) { return Button(text, GUI.skin.button, options); }
		/// <summary>
		/// Never returns true, since nothing is clicked here; Unity returns true on the frame the
		/// button is clicked.
		/// </summary>
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Show(text, style); return false; }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return Toggle(value, text, GUI.skin.toggle, options); }
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Show(text, style); return value; }
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) { return Window(id, screenRect, func, text, GUI.skin.window, options); }
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Show(text, style); func(id); return screenRect; }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public bool isLoaded { get { return true; } }
		public GameObject[] GetRootGameObjects() { return GameObject.All.FindAll(obj => obj.transform.parent == null).ToArray(); }
	}

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static int sceneCount { get { return 1; } }
		public static Scene GetSceneAt(int index) { return new Scene(); }
		/// <summary>
		/// Only raises sceneLoaded, at once; Unity loads the scene later and destroys the old
		/// scene's objects.
		/// </summary>
		public static void LoadScene(string sceneName) { if (sceneLoaded != null) sceneLoaded(new Scene(), LoadSceneMode.Single); }
	}
}
