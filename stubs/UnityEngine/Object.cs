// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour): hierarchy, components, look-ups.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	public class Object
	{
		static int nextId;

		internal readonly int id = ++nextId;
		internal bool destroyed;
		string objectName = "";

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Player.Clone(original);
		}

		public static Object Instantiate(Object original)
		{
			return Player.Clone(original);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (obj != null)
			{
				Player.ScheduleDestroy(obj, t);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
			{
				// The flag is set on child objects too, and scene loads skip only root objects
				// that carry it; Unity honours DontDestroyOnLoad only for root objects and warns
				// otherwise.
				go.dontDestroyOnLoad = true;
			}
		}

		static bool IsNull(Object o)
		{
			return (object)o == null || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b))
			{
				return IsNull(a) && IsNull(b);
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && IsNull(this);
		}

		public override int GetHashCode()
		{
			return id;
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool dontDestroyOnLoad;
		internal bool isTemplate;
		internal string scene;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			scene = Player.CurrentScene;
			Player.Register(this);
			Attach(new Transform());
		}

		public Transform transform { get { return (Transform)components[0]; } }

		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy
		{
			get
			{
				Transform p = transform.parent;
				return activeSelfValue && (p == null || p.gameObject.activeInHierarchy);
			}
		}

		// Live: in the game world (not destroyed, not part of a prefab template).
		internal bool IsLive
		{
			get { return !destroyed && !transform.root.gameObject.isTemplate; }
		}

		// Live and active in the hierarchy, worked out again only when some object's state or place has changed.
		int checkedAt = -1;
		bool activeAndLive;

		internal bool ActiveAndLive
		{
			get
			{
				if (checkedAt != Player.HierarchyVersion)
				{
					activeAndLive = IsLive && activeInHierarchy;
					checkedAt = Player.HierarchyVersion;
				}
				return activeAndLive;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfValue == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			activeSelfValue = value;
			Player.HierarchyVersion++;
			if (wasActive && !activeInHierarchy)
			{
				Player.OnDeactivated(this);
			}
			else if (!wasActive && activeInHierarchy)
			{
				Player.OnActivated(this);
			}
		}

		internal Component Attach(Component c)
		{
			c.owner = this;
			components.Add(c);
			Player.Register(c);
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = Attach((Component)Activator.CreateInstance(type, true));
			Player.OnComponentAdded(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T t && !c.destroyed)
				{
					return t;
				}
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in components)
			{
				if (c is T t && !c.destroyed)
				{
					found.Add(t);
				}
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			foreach (T t in GetComponentsInChildren<T>(false))
			{
				return t;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			Collect(this, includeInactive, found);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
		{
			if (go.destroyed || !includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.components)
			{
				if (c is T t && !c.destroyed)
				{
					found.Add(t);
				}
			}
			foreach (Transform child in go.transform.children)
			{
				Collect(child.gameObject, includeInactive, found);
			}
		}

		public static GameObject Find(string name)
		{
			// The whole name is compared, so a name with slashes is never walked as a path through
			// the hierarchy as Unity does; inactive and template objects are skipped.
			foreach (GameObject go in Player.ActiveObjects())
			{
				if (go.name == name)
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// Any tag string is accepted and an unknown one just gives null, where Unity throws
			// for a tag that is not defined.
			foreach (GameObject go in Player.ActiveObjects())
			{
				if (go.tag == tag)
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			// An unknown tag gives an empty array here, where Unity throws.
			foreach (GameObject go in Player.ActiveObjects())
			{
				if (go.tag == tag)
				{
					found.Add(go);
				}
			}
			return found.ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject owner;
		internal bool awoken;
		internal bool started;

		public GameObject gameObject { get { return owner; } }

		public Transform transform { get { return owner.transform; } }

		public override string name
		{
			get { return owner.name; }
			set { owner.name = value; }
		}

		public string tag
		{
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		public T GetComponent<T>()
		{
			return owner.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return owner.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return owner.GetComponentsInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return owner.GetComponentsInChildren<T>(false);
		}
	}

	public class Behaviour : Component
	{
		[SerializeField]
		bool isEnabled = true;

		public bool enabled
		{
			// Setting this only stores the flag: nothing sends OnEnable or OnDisable, which Unity
			// calls when a behaviour is switched on or off.
			get { return isEnabled; }
			set { isEnabled = value; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy || !gameObject.IsLive)
			{
				Debug.Log("StartCoroutine on '" + name + "' ignored: its object is not active");
				return null;
			}
			return Player.StartCoroutine(this, routine);
		}
	}
}
