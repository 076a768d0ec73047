// Stand-in for the Unity engine (UnityEngine), which can't be had here: only the members the game
// calls, with the engine rules it relies on, and the host's two calls, Application.Load and
// Application.Step, with which a program plays the engine's part.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		// A destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed;
			bool bNull = b is null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		private static GameObject GameObjectOf(Object obj) => obj as GameObject ?? ((Component)obj).gameObject;

		// Destroys the object, or the component's object, with its children.
		public static void Destroy(Object obj)
		{
			// Unity destroys at the end of the current frame, but this stub destroys at once, so
			// the object compares equal to null straight after the call.
			GameObject gameObject = GameObjectOf(obj);
			if (!GameObject.all.Remove(gameObject))
			{
				return;
			}
			foreach (GameObject child in GameObject.all.Where(other => other.transform.parent == gameObject.transform).ToList())
			{
				Destroy(child);
			}
			foreach (Component component in gameObject.components)
			{
				Application.Call(component, "OnDestroy");
				component.destroyed = true;
			}
			gameObject.destroyed = true;
		}

		public static T Instantiate<T>(T original) where T : Object => Instantiate(original, GameObjectOf(original).transform.position, new Quaternion());

		// A new active object with the same components and public fields; references to the
		// original's own object or components point at the copy's.
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			GameObject source = GameObjectOf(original);
			GameObject copy = new GameObject(source.name + "(Clone)");
			Dictionary<Object, Object> copies = new Dictionary<Object, Object> { { source, copy }, { source.transform, copy.transform } };
			foreach (Component component in source.components.Skip(1))
			{
				copies[component] = copy.AddComponent(component.GetType());
			}
			foreach (KeyValuePair<Object, Object> pair in copies)
			{
				foreach (FieldInfo field in pair.Key.GetType().GetFields())
				{
					object value = field.GetValue(pair.Key);
					field.SetValue(pair.Value, value is Object reference && copies.ContainsKey(reference) ? copies[reference] : value);
				}
			}
			copy.transform.position = position;
			Application.Awake(copy.components);
			return (T)copies[original];
		}

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

		public static T[] FindObjectsOfType<T>() where T : Object => GameObject.all.Where(g => g.active).SelectMany(g => g.components.Prepend<Object>(g)).OfType<T>().ToArray();

		public static void DontDestroyOnLoad(Object target) => GameObjectOf(target).persistent = true;
	}

	public class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool persistent;

		public GameObject(string name)
		{
			this.name = name;
			all.Add(this);
			transform = AddComponent<Transform>();
		}

		public Transform transform { get; }

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		internal Component AddComponent(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		// An inactive object is a prefab: never updated or found.
		public void SetActive(bool value) => active = value;
	}

	public class Component : Object
	{
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public AudioSource audio => GetComponent<AudioSource>();
		public Renderer renderer => GetComponent<Renderer>();

		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component
	{
		private Vector3 localPosition;
		private Transform parentTransform;

		// A child's position follows its parent's.
		public Vector3 position
		{
			get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
			set => localPosition = parentTransform == null ? value : value - parentTransform.position;
		}

		public Transform parent
		{
			get => parentTransform;
			set
			{
				Vector3 kept = position;
				parentTransform = value;
				position = kept;
			}
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool awoken;
		internal bool started;
	}

	public class TextMesh : Component
	{
		public string text;
		public Color color = Color.white;
		public Font font;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material;
	}

	public class Light : Component
	{
		public float range;
		public float intensity;
	}

	public class Camera : Component
	{
		/// <summary>
		/// Unity returns the first enabled camera tagged MainCamera; this stub takes the first
		/// Camera component it finds, whatever its tag.
		/// </summary>
		public static Camera main => FindObjectOfType<Camera>();
	}

	public class AudioSource : Component
	{
		public bool mute;
		public AudioClip clip;

		public void Play() => PlayOneShot(clip);

		public void PlayOneShot(AudioClip sound)
		{
			if (!mute)
			{
				Console.WriteLine("Sound: " + sound.name);
			}
		}
	}

	public class AudioClip : Object
	{
	}

	public class Font : Object
	{
	}

	public class Material : Object
	{
	}

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y) => (this.x, this.y) = (x, y);

		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

		public static float Distance(Vector2 a, Vector2 b) => ((Vector3)a - b).magnitude;
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0.0f);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1.0f;
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public Vector3 normalized => magnitude > 0.0f ? this * (1.0f / magnitude) : new Vector3();

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			Vector3 toTarget = target - current;
			return toTarget.magnitude <= maxDistanceDelta ? target : current + toTarget.normalized * maxDistanceDelta;
		}
	}

	public struct Quaternion
	{
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

		public static Color yellow => new Color(1.0f, 0.92f, 0.016f, 1.0f);
		public static Color red => new Color(1.0f, 0.0f, 0.0f, 1.0f);
		public static Color white => new Color(1.0f, 1.0f, 1.0f, 1.0f);
	}

	public struct Rect
	{
		/// <summary>
		/// This stub ignores every argument, unlike Unity, whose Rect keeps its position and size.
		/// </summary>
		public Rect(float x, float y, float width, float height)
		{
		}
	}

	public class MultilineAttribute : Attribute
	{
	}

	public enum KeyCode
	{
		Space,
		RightControl,
		F9
	}

	public enum RuntimePlatform
	{
		LinuxEditor,
		WindowsPlayer
	}

	public static class Time
	{
		public static float deltaTime;
	}

	// The host presses each key for one frame, so it is down and held in the same frame.
	public static class Input
	{
		internal static KeyCode[] keys;

		public static bool GetKey(KeyCode key) => keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
	}

	public static class RenderSettings
	{
		public static Color ambientLight;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}

	public static class Mathf
	{
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
	}

	public static class Random
	{
		private static readonly System.Random random = new System.Random();

		public static int Range(int min, int max) => random.Next(min, max);
		/// <summary>
		/// Unity's float Range can return max; NextDouble stays below 1, so this stub never reaches
		/// it.
		/// </summary>
		public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
	}

	public static class Application
	{
		public static readonly bool isEditor = true;
		public static readonly RuntimePlatform platform = RuntimePlatform.LinuxEditor;
		public static int loadedLevel;
		private static bool levelToLoad;
		private static Action scene;
		private static FrameContext context;

		// Done at the end of the frame.
		public static void LoadLevel(int level)
		{
			loadedLevel = level;
			levelToLoad = true;
		}

		// The host's part: destroys every object, installs on this thread the context each frame
		// drains, builds the scene and wakes it.
		public static void Load(Action buildScene)
		{
			GameObject.all.ToList().ForEach(Object.Destroy);
			context = new FrameContext();
			SynchronizationContext.SetSynchronizationContext(context);
			scene = buildScene;
			BuildScene();
		}

		private static void BuildScene()
		{
			levelToLoad = false;
			scene();
			// In Unity, AddComponent on an active object runs Awake at once. This stub wakes
			// behaviours only here and in Instantiate, so fields set after AddComponent are
			// already in place when Awake runs.
			Awake(Object.FindObjectsOfType<MonoBehaviour>());
		}

		// The host's part: one frame with these keys pressed and held.
		public static void Step(float deltaTime, params KeyCode[] keys)
		{
			Time.deltaTime = deltaTime;
			Input.keys = keys;
			while (context.posted.TryDequeue(out Action action))
			{
				action();
			}
			foreach (string method in new[] { "FixedUpdate", "Update", "LateUpdate" })
			{
				// Unity runs FixedUpdate on its own timestep, possibly zero or several times a
				// frame, and calls Start just before the first Update. This stub runs FixedUpdate
				// exactly once a frame, and Start before it.
				foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>().Where(b => !b.destroyed))
				{
					if (!behaviour.started)
					{
						behaviour.started = true;
						Call(behaviour, "Start");
					}
					Call(behaviour, method);
				}
			}
			if (levelToLoad)
			{
				GameObject.all.Where(g => !g.persistent).ToList().ForEach(Object.Destroy);
				BuildScene();
			}
		}

		internal static void Awake(IEnumerable<Component> components)
		{
			foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().Where(b => !b.awoken))
			{
				behaviour.awoken = true;
				Call(behaviour, "Awake");
			}
		}

		// Lifecycle methods are private, so they are found by name; what one throws is logged and
		// the frame goes on.
		internal static void Call(Component component, string method)
		{
			try
			{
				component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
			}
			catch (TargetInvocationException e)
			{
				Console.WriteLine(e.InnerException);
			}
		}

		private class FrameContext : SynchronizationContext
		{
			internal readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

			public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue(() => callback(state));
		}
	}
}
