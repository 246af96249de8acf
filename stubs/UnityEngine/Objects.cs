// Stand-in for the Unity engine (UnityEngine.dll): Object, GameObject, Component, Behaviour, MonoBehaviour, Transform.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object {
		internal bool destroyed;
		internal bool pendingDestroy;
		string _name;

		public virtual string name { get { return _name; } set { _name = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && destroyed; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// Destroyed at the end of the current frame (EngineLoop.Step).
		public static void Destroy(Object obj) {
			if (IsNull(obj) || obj.pendingDestroy)
				return;
			obj.pendingDestroy = true;
			EngineLoop.pendingDestroy.Add(obj);
		}

		public static void DestroyImmediate(Object obj) {
			if (IsNull(obj))
				return;
			GameObject go = obj as GameObject;
			if (go != null) {
				go.DestroyTree();
				return;
			}
			Component c = obj as Component;
			if (c != null && !(c is Transform))
				c.gameObject.components.Remove(c);
			obj.destroyed = true;
		}

		public static Object Instantiate(Object original) {
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			if (go != null)
				return go.CloneTree(null);
			Object copy = (Object)original.MemberwiseClone();
			copy.pendingDestroy = false;
			copy.name = original.name + "(Clone)";
			return copy;
		}

		internal static void CopyFields(object from, object to) {
			for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(to, f.GetValue(from));
		}
	}

	public class GameObject : Object {
		// Live GameObjects of the scene, in creation order. Assets (prefabs from Resources) are not in it.
		internal static readonly List<GameObject> scene = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();
		internal bool inScene;
		bool _activeSelf = true;
		Transform _transform;

		public int layer;
		public bool isStatic;

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool inScene) {
			this.name = name;
			this.inScene = inScene;
			_transform = new Transform();
			_transform.gameObject = this;
			components.Add(_transform);
			if (inScene)
				scene.Add(this);
		}

		public Transform transform { get { return _transform; } }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy { get { return _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value) {
			_activeSelf = value;
			if (value)
				AwakeTree();
		}

		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (c is ParticleSystem && GetComponent<Renderer>() == null)
				AddComponent(typeof(ParticleSystemRenderer));
			if (inScene && activeInHierarchy)
				EngineLoop.Awake(c as MonoBehaviour);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type) {
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		// "a/b/c" walks the hierarchy from any object named "a"; a leading '/' only matches root objects.
		public static GameObject Find(string name) {
			bool rootOnly = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split(new char[] { '/' }, 2);
			foreach (GameObject go in scene.ToArray()) {
				if (go.destroyed || go.name != parts[0] || (rootOnly && go.transform.parent != null) || !go.activeInHierarchy)
					continue;
				Transform t = parts.Length > 1 ? go.transform.Find(parts[1]) : go.transform;
				if (t != null && t.gameObject.activeInHierarchy)
					return t.gameObject;
			}
			return null;
		}

		internal void AwakeTree() {
			if (!inScene || !activeInHierarchy)
				return;
			foreach (Component c in components.ToArray())
				EngineLoop.Awake(c as MonoBehaviour);
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.AwakeTree();
		}

		internal GameObject CloneTree(Transform parent) {
			GameObject copy = new GameObject(parent == null ? name + "(Clone)" : name, true);
			copy.layer = layer;
			copy.isStatic = isStatic;
			copy._activeSelf = _activeSelf;
			copy.transform.SetParentRaw(parent);
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			copy.transform.localScale = transform.localScale;
			foreach (Component c in components) {
				if (c is Transform || c.destroyed)
					continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				CopyFields(c, cc);
				MonoBehaviour mb = cc as MonoBehaviour;
				if (mb != null)
					mb.awoken = mb.started = false;
				cc.gameObject = copy;
				copy.components.Add(cc);
			}
			foreach (Transform child in transform.children)
				child.gameObject.CloneTree(copy.transform);
			if (parent == null)
				copy.AwakeTree();
			return copy;
		}

		internal void DestroyTree() {
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.DestroyTree();
			foreach (Component c in components)
				c.destroyed = true;
			transform.SetParentRaw(null);
			scene.Remove(this);
			destroyed = true;
		}
	}

	public class Component : Object {
		internal GameObject _gameObject;

		public GameObject gameObject { get { return _gameObject; } internal set { _gameObject = value; } }
		public Transform transform { get { return _gameObject.transform; } }
		public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }

		public Camera camera { get { return _gameObject.camera; } }
		public Renderer renderer { get { return _gameObject.renderer; } }
		public ParticleSystem particleSystem { get { return _gameObject.particleSystem; } }
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;

		public bool useGUILayout = true;
	}

	public class Transform : Component {
		internal readonly List<Transform> children = new List<Transform>();
		Transform _parent;

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		internal Transform() { }

		public Transform parent {
			get { return _parent; }
			set {
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				SetParentRaw(value);
				position = p;
				rotation = r;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
				if (value != null)
					gameObject.AwakeTree();
			}
		}

		internal void SetParentRaw(Transform p) {
			if (_parent != null)
				_parent.children.Remove(this);
			_parent = p;
			if (p != null)
				p.children.Add(this);
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public Transform Find(string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				Transform found = null;
				foreach (Transform c in t.children)
					if (c.gameObject.name == part && !c.destroyed) {
						found = c;
						break;
					}
				if (found == null)
					return null;
				t = found;
			}
			return t;
		}

		public Matrix4x4 localToWorldMatrix {
			get {
				Matrix4x4 m = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return _parent == null ? m : _parent.localToWorldMatrix * m;
			}
		}

		public Vector3 position {
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 lossyScale { get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); } }

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }

		public Vector3 InverseTransformPoint(Vector3 p) {
			if (_parent != null)
				p = _parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRotation) * (p - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}

		public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
	}
}
