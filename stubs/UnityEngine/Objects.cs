// Stand-in for the Unity engine (UnityEngine): objects, components, transforms, the messages the
// engine sends to scripts and the frame loop that sends them. It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;
		public virtual string name { get; set; } = string.Empty;

		public static bool operator ==(Object a, Object b) {
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object other ? this == other : o == null && destroyed; }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>
		/// Destroy here takes only a GameObject and takes it apart at once, sending OnDisable and
		/// OnDestroy before it returns. Unity accepts any Object and holds the destruction back
		/// until the current Update loop is over.
		/// </summary>
		public static void Destroy(GameObject obj) {
			obj.DestroyNow();
		}

		public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

		public static T Instantiate<T>(T original, Transform parent) where T : Object {
			var copy = (T)original.Copy(parent);
			copy.name = original.name + "(Clone)";
			return copy;
		}

		/// <summary>
		/// For a component or any other original that is not a GameObject, this is a shallow field
		/// copy. It stays tied to the same GameObject and never joins its component list. In Unity,
		/// instantiating a component clones its whole GameObject and returns the matching
		/// component.
		/// </summary>
		internal virtual Object Copy(Transform parent) { return (Object)MemberwiseClone(); }
	}

	public sealed class GameObject : Object {
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool inScene;
		bool active = true;

		public Transform transform { get; private set; }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy {
			get { return active && (transform.parent == null ? inScene : transform.parent.gameObject.activeInHierarchy); }
		}

		public GameObject(string name = "", params Type[] components) : this(name, true, components) { }

		internal GameObject(string name, bool inScene, Type[] types) {
			this.name = name;
			this.inScene = inScene;
			if (types != null) {
				transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
				Attach(transform);
				foreach (Type t in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) {
					AddComponent(t);
				}
			}
			if (inScene) {
				roots.Add(this);
			}
		}

		void Attach(Component c) {
			c.gameObject = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type) {
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (activeInHierarchy) {
				c.Wake();
			}
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public T GetComponentInChildren<T>() {
			return activeInHierarchy ? ActiveInTree<T>().FirstOrDefault() : default(T);
		}

		// The components of type T in this object and its active children, depth first.
		IEnumerable<T> ActiveInTree<T>() {
			if (!active) return Enumerable.Empty<T>();
			return components.OfType<T>().Concat(transform.children.ToArray().SelectMany(c => c.gameObject.ActiveInTree<T>()));
		}

		// The same over every object of the scene, taken at once.
		internal static List<T> ActiveInScene<T>() {
			return roots.ToArray().SelectMany(r => r.ActiveInTree<T>()).ToList();
		}

		public void SetActive(bool value) {
			bool was = activeInHierarchy;
			active = value;
			ActiveChanged(was);
		}

		internal void ActiveChanged(bool was) {
			if (activeInHierarchy != was) Propagate(!was);
		}

		void Propagate(bool nowActive) {
			foreach (Component c in components.ToArray()) {
				if (nowActive) {
					c.Wake();
				} else if (c is Behaviour b && b.enabled && b.awoken) {
					b.Send("OnDisable");
				}
			}
			foreach (Transform child in transform) {
				if (child.gameObject.active) child.gameObject.Propagate(nowActive);
			}
		}

		public void SendMessage(string methodName, object value = null) {
			bool received = false;
			foreach (Component c in components.ToArray()) {
				received |= c.Send(methodName, value);
			}
			if (!received) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public static GameObject Find(string name) {
			return ActiveInScene<Transform>().FirstOrDefault(t => t.name == name)?.gameObject;
		}

		internal void DestroyNow() {
			if (activeInHierarchy) Propagate(false);
			transform.Detach();
			MarkDestroyed();
		}

		void MarkDestroyed() {
			destroyed = true;
			foreach (Component c in components) {
				if (c.awoken) c.Send("OnDestroy");
				c.destroyed = true;
			}
			foreach (Transform child in transform) child.gameObject.MarkDestroyed();
		}

		internal override Object Copy(Transform parent) {
			var map = new Dictionary<Object, Object>();
			GameObject copy = Clone(map, parent);
			foreach (Component c in map.Values.OfType<Component>()) {
				for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(c, mapped);
					}
				}
			}
			if (copy.activeInHierarchy) copy.Propagate(true);
			return copy;
		}

		// Copies this object and its children with their components; references are remapped after.
		GameObject Clone(Dictionary<Object, Object> map, Transform parent) {
			var go = new GameObject(name, parent == null, null) { active = active };
			map[this] = go;
			foreach (Component c in components) {
				var cc = (Component)c.Copy(null);
				cc.awoken = cc.started = false;
				go.Attach(cc);
				map[c] = cc;
			}
			go.transform = (Transform)map[transform];
			go.transform.children = new List<Transform>();
			go.transform.parentTransform = null;
			if (parent != null) {
				go.transform.parentTransform = parent;
				parent.children.Add(go.transform);
			}
			foreach (Transform child in transform) child.gameObject.Clone(map, go.transform);
			return go;
		}
	}

	public class Component : Object {
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		internal bool awoken, started;

		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }

		internal void Wake() {
			if (!awoken) {
				awoken = true;
				Send("Awake");
			}
			if (this is Behaviour b && b.enabled) Send("OnEnable");
		}

		// Calls a script's message by name, private ones too, most-derived first; an exception is logged.
		internal bool Send(string message, object arg = null) {
			if (!(this is MonoBehaviour)) return false;
			Type type = GetType();
			if (!messages.TryGetValue((type, message), out MethodInfo m)) {
				for (Type t = type; t != null && m == null; t = t.BaseType) {
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == message && x.GetParameters().Length <= 1);
				}
				messages[(type, message)] = m;
			}
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			try {
				m.Invoke(this, ps.Length == 0 ? null : new[] { arg ?? (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) });
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			} catch (ArgumentException) {
				Debug.LogError("Failed to call function " + message + " of class " + type.Name + " on " + name);
			}
			return true;
		}
	}

	public class Behaviour : Component {
		/// <summary>
		/// enabled is fixed at true in this stub and has no setter. In Unity a Behaviour can be
		/// switched off and back on, which sends OnDisable and OnEnable.
		/// </summary>
		public bool enabled { get; } = true;
		internal bool isLive { get { return !destroyed && enabled && gameObject.activeInHierarchy; } }
	}

	public class YieldInstruction { }

	public class AsyncOperation : YieldInstruction {
		/// <summary>
		/// isDone is always true in this stub's base class, unlike Unity, where it stays false
		/// until the operation finishes.
		/// </summary>
		public virtual bool isDone { get { return true; } }
	}

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;

		internal bool Step() {
			// Only an unfinished AsyncOperation holds a coroutine back here, so any other yielded
			// value, a Coroutine included, resumes it on the next frame. In Unity, yielding a
			// Coroutine waits for that coroutine to end.
			if (routine.Current is AsyncOperation op && !op.isDone) return true;
			try {
				return routine.MoveNext();
			} catch (Exception e) {
				Debug.LogException(e);
				return false;
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Action> nextFrame = new List<Action>();

		public Coroutine StartCoroutine(IEnumerator routine) {
			var c = new Coroutine { owner = this, routine = routine };
			if (c.Step()) coroutines.Add(c);
			return c;
		}

		// One frame: actions due now, first-frame messages, Update, LateUpdate, coroutines, then time.
		internal static void RunFrame() {
			Action[] due = nextFrame.ToArray();
			nextFrame.Clear();
			foreach (Action a in due) a();
			foreach (MonoBehaviour m in GameObject.ActiveInScene<MonoBehaviour>()) {
				if (m.isLive && !m.started) {
					m.started = true;
					m.Send("OnApplicationPause", false);
					m.Send("Start");
				}
			}
			foreach (string message in new[] { "Update", "LateUpdate" }) {
				foreach (MonoBehaviour m in GameObject.ActiveInScene<MonoBehaviour>()) {
					if (m.isLive && m.started) m.Send(message);
				}
			}
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy || !c.Step()) coroutines.Remove(c);
			}
			Time.Advance();
		}
	}

	public class Transform : Component, IEnumerable {
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; } = Vector3.zero;
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;
		public Transform parent { get { return parentTransform; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public void SetParent(Transform newParent, bool worldPositionStays = true) {
			Vector3 pos = position;
			Quaternion rot = rotation;
			bool was = gameObject.activeInHierarchy;
			Detach();
			parentTransform = newParent;
			if (newParent != null) {
				newParent.children.Add(this);
			} else if (gameObject.inScene) {
				GameObject.roots.Add(gameObject);
			}
			// Only position and rotation are kept in world space here. With worldPositionStays,
			// Unity also adjusts the local scale so that the world scale stays the same.
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
			}
			gameObject.ActiveChanged(was);
		}

		internal void Detach() {
			if (parentTransform != null) {
				parentTransform.children.Remove(this);
			} else {
				GameObject.roots.Remove(gameObject);
			}
			parentTransform = null;
		}

		public Vector3 lossyScale { get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); } }

		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition); }
			set {
				if (parent == null) {
					localPosition = value;
				} else {
					Vector3 s = parent.lossyScale;
					Vector3 p = Quaternion.Inverse(parent.rotation) * (value - parent.position);
					localPosition = new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
				}
			}
		}

		public Quaternion rotation {
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		// As in the engine, a zero viewing vector leaves the rotation as it was.
		public void LookAt(Vector3 worldPosition) {
			Vector3 forward = worldPosition - position;
			if (forward.magnitude > 1e-5f) rotation = Quaternion.LookRotation(forward);
		}
	}

	public sealed class RectTransform : Transform {
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 offsetMin {
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set {
				Vector2 offset = value - offsetMin;
				sizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax {
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set {
				Vector2 offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, pivot);
			}
		}

		public Rect rect {
			get {
				Vector2 parentSize = parent is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
				Vector2 size = Vector2.Scale(parentSize, anchorMax - anchorMin) + sizeDelta;
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
	}
}
