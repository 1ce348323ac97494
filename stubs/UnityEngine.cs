// Stand-in for the Unity engine (UnityEngine, UnityEngine.AddressableAssets, UnityEngine.Rendering and
// UNet's UnityEngine.Networking): a plain object tree with the engine behaviour that MoreDrones relies
// on. Nothing is rendered, and rotations are not modelled (the code only sets identity rotations).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine {
	public class Object {
		private static readonly MethodInfo ShallowCopy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		internal bool destroyed;

		public virtual string name { get; set; }

		public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

		public static T Instantiate<T>(T original, Transform parent = null) where T : Object => Instantiate(original, parent, null);

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, null, position);

		// Copies the original with everything under it: references into the copied tree point at the
		// copy, plain serializable classes and arrays are copied, and other assets stay shared.
		private static T Instantiate<T>(T original, Transform parent, Vector3? position) where T : Object {
			var copies = new Dictionary<object, object>();
			// A Component is copied alone here, still pointing at the same GameObject and not
			// added to it, while Unity clones the component's whole GameObject.
			foreach (var item in original is GameObject tree ? tree.Tree() : new[] { original }) {
				copies[item] = ShallowCopy.Invoke(item, null);
			}
			foreach (var copy in copies.Values.ToArray()) {
				CopyFields(copy, copies);
			}
			var clone = (T)copies[original];
			clone.name = original.name + "(Clone)";
			if (clone is GameObject root) {
				root.transform.SetParent(parent, false);
				root.transform.localPosition = position ?? root.transform.localPosition;
				foreach (var gameObject in root.Tree().OfType<GameObject>()) {
					GameObject.scene.Add(gameObject);
					gameObject.Wake();
				}
			}
			return clone;
		}

		private static void CopyFields(object target, Dictionary<object, object> copies) {
			for (var type = target.GetType(); type != null; type = type.BaseType) {
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					field.SetValue(target, Copy(field.GetValue(target), copies));
				}
			}
		}

		private static object Copy(object value, Dictionary<object, object> copies) {
			if (value == null) {
				return null;
			}
			if (copies.TryGetValue(value, out var copied)) {
				return copied;
			}
			var type = value.GetType();
			if (value is Object || value is string || value is Type || value is Delegate || type.IsPrimitive || type.IsEnum || !(type.IsValueType || type.IsSerializable)) {
				return value;
			}
			var copy = value is Array array ? array.Clone() : type.IsValueType ? value : ShallowCopy.Invoke(value, null);
			if (!type.IsValueType) {
				copies[value] = copy;
			}
			if (copy is Array items) {
				for (var i = 0; i < items.Length; i++) {
					items.SetValue(Copy(items.GetValue(i), copies), i);
				}
			} else {
				CopyFields(copy, copies);
			}
			return copy;
		}

		public static void DestroyImmediate(Object obj) {
			if (obj is Component component) {
				component.gameObject.components.Remove(component);
			} else if (obj is GameObject gameObject) {
				gameObject.transform.SetParent(null, false);
				foreach (var item in gameObject.Tree()) {
					item.destroyed = true;
				}
			}
			obj.destroyed = true;
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			return GameObject.scene.Where(gameObject => gameObject && gameObject.activeInHierarchy).SelectMany(gameObject => gameObject.GetComponents<T>()).ToArray();
		}
	}

	public class GameObject : Object {
		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		public int layer;

		public GameObject(string name, params Type[] components) {
			this.name = name;
			AddComponent(typeof(Transform));
			scene.Add(this);
			foreach (var type in components) {
				AddComponent(type);
			}
		}

		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
		public Transform transform => (Transform)components[0];

		/// <summary>
		/// Only sets the flag in this stub, while in Unity activating an object also runs Awake on
		/// its behaviours that have not yet woken.
		/// </summary>
		public void SetActive(bool value) => activeSelf = value;

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type) {
			var component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			if (component is MonoBehaviour behaviour && activeInHierarchy) {
				behaviour.Wake();
			}
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public T[] GetComponents<T>() => components.OfType<T>().ToArray();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var found = new List<T>();
			if (includeInactive || activeInHierarchy) {
				found.AddRange(components.OfType<T>());
				foreach (var child in transform.children) {
					found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
				}
			}
			return found.ToArray();
		}

		internal IEnumerable<Object> Tree() => GetComponentsInChildren<Transform>(true).SelectMany(transform => transform.gameObject.components.Prepend<Object>(transform.gameObject));

		internal void Wake() {
			if (activeInHierarchy) {
				foreach (var behaviour in GetComponents<MonoBehaviour>()) {
					behaviour.Wake();
				}
			}
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }

		public T GetComponent<T>() => gameObject.GetComponent<T>();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class MonoBehaviour : Component {
		private static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();

		// Awake runs at once; Start waits for the next frame (RunStarts), as in the engine.
		internal void Wake() {
			Send("Awake");
			starting.Add(this);
		}

		internal static void RunStarts() {
			var ready = starting.ToArray();
			starting.Clear();
			foreach (var behaviour in ready.Where(behaviour => behaviour)) {
				behaviour.Send("Start");
			}
		}

		private void Send(string message) => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
	}

	public class Transform : Component {
		public Vector3 localPosition;
		public Quaternion localRotation;
		public Vector3 localScale = Vector3.one;
		internal List<Transform> children = new List<Transform>();

		public Transform parent { get; private set; }
		/// <summary>
		/// Read-only here, computed from the parents' scale and position, while Unity's
		/// Transform.position can also be set.
		/// </summary>
		public Vector3 position => parent ? parent.localToWorldMatrix.MultiplyPoint3x4(localPosition) : localPosition;
		public Vector3 lossyScale => parent ? Vector3.Scale(parent.lossyScale, localScale) : localScale;
		public Matrix4x4 localToWorldMatrix => new Matrix4x4(lossyScale, position);
		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		// The local position and scale are kept: every caller passes worldPositionStays = false.
		public void SetParent(Transform parent, bool worldPositionStays) {
			this.parent?.children.Remove(this);
			this.parent = parent;
			parent?.children.Add(this);
		}

		public Transform Find(string path) {
			var found = this;
			foreach (var part in path.Split('/')) {
				found = found.children.FirstOrDefault(child => child.name == part);
				if (!found) {
					return null;
				}
			}
			return found;
		}
	}

	public class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
	}

	public class Material : Object { }

	public class Texture : Object { }

	public class Texture2D : Texture {
		public int width, height;
	}

	public class Sprite : Object {
		public Texture2D texture;

		/// <summary>
		/// The rect and pivot are ignored in this stub, while Unity's Sprite.Create uses them to
		/// cut and place the sprite.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
	}

	public class Mesh : Object {
		public Bounds bounds;
	}

	public class MeshFilter : Component {
		public Mesh sharedMesh;
	}

	public class Collider : Component { }

	public class Renderer : Component {
		private Material[] materials = new Material[0];
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;

		// Read and written as copies, as in the engine: editing the returned array alone changes nothing.
		public Material[] sharedMaterials { get => (Material[])materials.Clone(); set => materials = (Material[])value.Clone(); }
		public Material sharedMaterial => materials.FirstOrDefault();
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer {
		public Mesh sharedMesh;
		public Transform rootBone;
		public bool updateWhenOffscreen;
		public Bounds localBounds;
	}

	public enum ParticleSystemShapeType { Sphere, MeshRenderer }

	public enum ParticleSystemMeshShapeType { Vertex, Edge }

	public class ParticleSystem : Component {
		private Color startColor;
		private ParticleSystemShapeType shapeType;
		private ParticleSystemMeshShapeType meshShapeType;
		private MeshRenderer meshRenderer;

		public MainModule main => new MainModule { system = this };
		public ShapeModule shape => new ShapeModule { system = this };

		// Each module writes through to its system, as in the engine.
		public struct MainModule {
			internal ParticleSystem system;
			public Color startColor { get => system.startColor; set => system.startColor = value; }
		}

		public struct ShapeModule {
			internal ParticleSystem system;
			public ParticleSystemShapeType shapeType { get => system.shapeType; set => system.shapeType = value; }
			public ParticleSystemMeshShapeType meshShapeType { get => system.meshShapeType; set => system.meshShapeType = value; }
			public MeshRenderer meshRenderer { get => system.meshRenderer; set => system.meshRenderer = value; }
		}
	}

	// Reads the placeholder bundle's plain text: a line per component, "<asset>/<path>;<Component>;<field>=<value>;...".
	public class AssetBundle : Object {
		private readonly GameObject assets = new GameObject("AssetBundle");

		/// <summary>
		/// A missing file throws from File.ReadAllLines in this stub, while Unity's LoadFromFile
		/// returns null.
		/// </summary>
		public static AssetBundle LoadFromFile(string path) {
			var bundle = new AssetBundle();
			bundle.assets.SetActive(false);
			foreach (var parts in File.ReadAllLines(path).Where(line => line.Length > 0 && line[0] != '#').Select(line => line.Split(';'))) {
				var gameObject = bundle.ObjectAt(parts[0]);
				var type = typeof(Object).Assembly.GetTypes().First(candidate => candidate.Name == parts[1]);
				var component = type == typeof(Transform) ? gameObject.transform : gameObject.AddComponent(type);
				foreach (var setting in parts.Skip(2).Select(part => part.Split('='))) {
					var field = type.GetField(setting[0]);
					field.SetValue(component, Value(field.FieldType, setting[1], bundle.ObjectAt(parts[0].Split('/')[0]).transform));
				}
			}
			return bundle;
		}

		/// <summary>
		/// Only GameObjects under the bundle's root are found here, so a request for any other
		/// asset type gives null, while Unity loads assets of any type by name.
		/// </summary>
		public T LoadAsset<T>(string name) where T : Object => assets.transform.Find(name)?.gameObject as T;

		private GameObject ObjectAt(string path) {
			var current = assets.transform;
			foreach (var part in path.Split('/')) {
				var next = current.Find(part);
				if (!next) {
					next = new GameObject(part).transform;
					next.SetParent(current, false);
				}
				current = next;
			}
			return current.gameObject;
		}

		private static object Value(Type type, string text, Transform asset) {
			if (type == typeof(Transform)) {
				return asset.Find(text);
			}
			var n = text.Split(' ').Select(number => float.Parse(number, CultureInfo.InvariantCulture)).ToArray();
			if (type == typeof(Vector3)) {
				return new Vector3(n[0], n[1], n[2]);
			}
			if (type == typeof(Mesh)) {
				return new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(n[0], n[1], n[2])) };
			}
			if (type == typeof(Texture)) {
				return new Texture2D { width = (int)n[0], height = (int)n[1] };
			}
			return Convert.ChangeType(n[0], type, CultureInfo.InvariantCulture);
		}
	}

	public struct Vector2 {
		/// <summary>
		/// Both values are dropped in this stub, while Unity's Vector2 keeps x and y.
		/// </summary>
		public Vector2(float x, float y) { }
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
		public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
	}

	public struct Quaternion {
		/// <summary>
		/// identity is the all-zero default here, while Unity's identity is (0, 0, 0, 1).
		/// </summary>
		public static Quaternion identity => default;
	}

	// Scale, then translation: the stand-in's transforms have no rotation.
	public struct Matrix4x4 {
		private readonly Vector3 scale, translation;

		public Matrix4x4(Vector3 scale, Vector3 translation) {
			this.scale = scale;
			this.translation = translation;
		}

		public Matrix4x4 inverse {
			get {
				var inverseScale = new Vector3(1 / scale.x, 1 / scale.y, 1 / scale.z);
				return new Matrix4x4(inverseScale, Vector3.zero - Vector3.Scale(inverseScale, translation));
			}
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(Vector3.Scale(a.scale, b.scale), a.MultiplyPoint3x4(b.translation));

		public Vector3 MultiplyPoint3x4(Vector3 point) => Vector3.Scale(scale, point) + translation;
	}

	public struct Bounds {
		public Vector3 min, max;

		public Bounds(Vector3 center, Vector3 size) {
			min = center - size * 0.5f;
			max = center + size * 0.5f;
		}

		public Vector3 size => max - min;

		public void Encapsulate(Vector3 point) {
			min = Vector3.Min(min, point);
			max = Vector3.Max(max, point);
		}
	}

	public struct Rect {
		/// <summary>
		/// All four values are dropped in this stub, while Unity's Rect keeps them.
		/// </summary>
		public Rect(float x, float y, float width, float height) { }
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b) {
			this.r = r;
			this.g = g;
			this.b = b;
			a = 1;
		}

		public static Color white => new Color(1, 1, 1);
	}
}

namespace UnityEngine.Rendering {
	public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.AddressableAssets {
	public static class Addressables {
		// What the game registered under each key; loading completes at once.
		internal static readonly Dictionary<string, object> assets = new Dictionary<string, object>();

		/// <summary>
		/// A key that is not registered, or an asset of another type, gives a default result here,
		/// while Addressables fails the load with an invalid key error.
		/// </summary>
		public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key) => new AsyncOperationHandle<T>(assets.TryGetValue(key, out var asset) && asset is T result ? result : default);
	}

	public struct AsyncOperationHandle<T> {
		private readonly T result;

		internal AsyncOperationHandle(T result) {
			this.result = result;
		}

		public T WaitForCompletion() => result;
	}
}

namespace UnityEngine.Networking {
	// The host example is the server, and no client is connected to receive spawned objects.
	public static class NetworkServer {
		/// <summary>
		/// Fixed at true in this stub, while UNet's value is true only while a server is running.
		/// </summary>
		public static bool active => true;

		/// <summary>
		/// Does nothing here, while UNet's Spawn creates the object on connected clients.
		/// </summary>
		public static void Spawn(GameObject obj) { }
	}
}
