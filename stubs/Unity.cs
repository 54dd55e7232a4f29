// Stand-in for the Unity engine (no engine runs here): the members NavCheck calls, plus Time.Frame and the
// Input fields through which a host runs frames. No rotation maths; every collider is a box.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine {
	public record struct Vector3(float x, float y, float z) {
		public static readonly Vector3 zero = new(0, 0, 0), up = new(0, 1, 0);
		public float magnitude => MathF.Sqrt(Dot(this, this));
		public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;

		public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
		public static Vector3 operator *(float f, Vector3 a) => a * f;
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
	}

	public struct Quaternion {
		public static readonly Quaternion identity;
	}

	public record struct Color(float r, float g, float b, float a = 1) {
		public static readonly Color red = new(1, 0, 0), green = new(0, 1, 0), yellow = new(1, 1, 0);
	}

	public enum KeyCode { None, N }

	public enum PrimitiveType { Sphere, Cube }

	public static class Mathf {
		public const float Infinity = float.PositiveInfinity;
	}

	public static class Debug {
		public static void LogError(object message) => Console.WriteLine(message);
	}

	public static class Input {
		// Stand-in only: what the host presses for one frame.
		public static KeyCode key;
		public static int mouseButton = -1;

		public static bool GetKeyDown(KeyCode k) => key == k;
		public static bool GetMouseButtonDown(int button) => mouseButton == button;
	}

	public static class Time {
		public static float time, deltaTime;

		// Stand-in only: one frame as the engine runs it.
		public static void Frame(float dt) {
			time += dt;
			deltaTime = dt;
			// Unity skips Update on inactive objects and disabled behaviours; this stub only skips
			// destroyed ones.
			foreach (var b in Object.FindObjectsOfType<MonoBehaviour>()) if (b) b.Call("Update");
			foreach (var t in Object.FindObjectsOfType<TrailRenderer>()) t.Record();
			Input.key = KeyCode.None;
			Input.mouseButton = -1;
		}
	}

	public class AnimationCurve {
		/// <summary>
		/// The arguments are ignored and an empty curve is returned, whereas Unity builds a curve
		/// holding that constant value.
		/// </summary>
		public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => new();
	}

	public class Shader {
		internal static bool inConstructor;

		public static Shader Find(string name) => inConstructor ? throw new InvalidOperationException("Shader.Find is not allowed in a constructor or field initializer") : new();
	}

	public class Material {
		public Color color = new(1, 1, 1);
		public bool enableInstancing;

		public Material(Shader shader) { }
	}

	public class Object {
		internal static readonly List<Object> all = new();
		internal bool destroyed;
		internal virtual bool Alive => !destroyed;

		public static implicit operator bool(Object o) => o != null && o.Alive;
		/// <summary>
		/// Unity delays destruction until after the current frame's updates; here the object counts
		/// as gone at once.
		/// </summary>
		public static void Destroy(Object o) => o.destroyed = true;
		/// <summary>
		/// Unity's FindObjectsOfType leaves out inactive objects; this stub returns components of
		/// inactive objects too.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object => all.OfType<T>().Where(o => o).ToArray();
		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
	}

	public class GameObject : Object {
		public string name;
		public bool isStatic;
		public int layer;
		internal bool active = true;
		private readonly List<Component> components = new();
		public readonly Transform transform;

		public GameObject(string name = "New Game Object") {
			this.name = name;
			all.Add(this);
			transform = AddComponent<Transform>();
		}

		// A child goes with its parent.
		internal override bool Alive => !destroyed && (transform.parent == null || transform.parent.gameObject);

		public void SetActive(bool value) => active = value;
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		// As in the engine: one renderer an object (else null), and no Shader.Find while a component is built.
		public T AddComponent<T>() where T : Component, new() {
			if (typeof(T).IsSubclassOf(typeof(Renderer)) && GetComponent<Renderer>() != null) return null;
			Shader.inConstructor = true;
			var c = new T { gameObject = this };
			Shader.inConstructor = false;
			components.Add(c);
			all.Add(c);
			if (c is MonoBehaviour b) b.Call("Awake");
			return c;
		}

		public static GameObject Find(string name) => FindObjectsOfType<GameObject>().FirstOrDefault(g => g.active && g.name == name);

		public static GameObject CreatePrimitive(PrimitiveType type) {
			var g = new GameObject(type.ToString());
			g.AddComponent<MeshRenderer>();
			g.AddComponent<Collider>();
			return g;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		internal override bool Alive => !destroyed && gameObject;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class MonoBehaviour : Component {
		internal void Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
	}

	public class Transform : Component {
		internal Transform parent;
		/// <summary>
		/// In Unity, forward is derived from the rotation, and setting it rotates the object. Here
		/// it is a plain field that nothing else reads.
		/// </summary>
		public Vector3 localPosition, localScale = new(1, 1, 1), forward = new(0, 0, 1);
		public Quaternion rotation, localRotation;

		public Vector3 position {
			// Unity applies the parent's rotation and scale; this stub only adds the parent's
			// position.
			get => parent == null ? localPosition : parent.position + localPosition;
			set => localPosition = parent == null ? value : value - parent.position;
		}

		public Transform root => parent == null ? this : parent.root;

		public void SetParent(Transform p, bool worldPositionStays = true) {
			var world = position;
			parent = p;
			if (worldPositionStays) position = world;
		}
	}

	public class Renderer : Component {
		private Material own;
		public Material material { get => own ??= new Material(null); set => own = value; }
		public LightProbeUsage lightProbeUsage;
		public ReflectionProbeUsage reflectionProbeUsage;
		public RayTracingMode rayTracingMode;
		public ShadowCastingMode shadowCastingMode;
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer {
		private Vector3[] points = new Vector3[2];
		public float widthMultiplier;
		public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }

		public void SetPositions(Vector3[] positions) => Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
	}

	public class TrailRenderer : Renderer {
		private readonly List<Vector3> points = new();
		public float time, widthMultiplier;
		public AnimationCurve widthCurve;
		public int positionCount => points.Count;

		public void Clear() => points.Clear();

		public void SetPosition(int index, Vector3 position) {
			if (index >= 0 && index < points.Count) points[index] = position;
		}

		/// <summary>
		/// Unity drops points older than time and spaces them by a minimum distance. Here every
		/// change of position adds a point that never expires.
		/// </summary>
		internal void Record() {
			if (points.Count == 0 || points[^1] != transform.position) points.Add(transform.position);
		}
	}

	public class Collider : Component {
		public bool enabled = true;

		// The distance at which a ray enters the box of the transform's position and localScale.
		internal bool Hit(Vector3 origin, Vector3 direction, out float distance) {
			Vector3 center = transform.position, half = transform.localScale * 0.5f;
			float near = 0, far = float.PositiveInfinity;
			void Slab(float o, float d, float c, float h) {
				if (d == 0) {
					if (Math.Abs(o - c) > h) far = -1;
					return;
				}
				float a = (c - h - o) / d, b = (c + h - o) / d;
				near = Math.Max(near, Math.Min(a, b));
				far = Math.Min(far, Math.Max(a, b));
			}
			Slab(origin.x, direction.x, center.x, half.x);
			Slab(origin.y, direction.y, center.y, half.y);
			Slab(origin.z, direction.z, center.z, half.z);
			distance = near;
			return near <= far;
		}
	}

	public struct RaycastHit {
		public Vector3 point;
		public Transform transform;
	}

	public static class Physics {
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = -1) {
			hitInfo = default;
			direction = direction.normalized;
			foreach (var c in Object.FindObjectsOfType<Collider>()) {
				if (c.enabled && c.gameObject.active && (layerMask >> c.gameObject.layer & 1) == 1 && c.Hit(origin, direction, out var d) && d <= maxDistance) {
					maxDistance = d;
					hitInfo = new RaycastHit { point = origin + direction * d, transform = c.transform };
				}
			}
			return hitInfo.transform != null;
		}
	}
}

namespace UnityEngine.Events {
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement {
	public struct Scene { }

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager {
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		// Stand-in: no scene is built; loading only raises sceneLoaded.
		public static void LoadScene(string sceneName, LoadSceneMode mode) => sceneLoaded?.Invoke(new Scene(), mode);
	}
}

namespace UnityEngine.Rendering {
	public enum LightProbeUsage { Off }

	public enum ReflectionProbeUsage { Off }

	public enum ShadowCastingMode { Off }
}

namespace UnityEngine.Experimental.Rendering {
	public enum RayTracingMode { Off }
}
