// Stand-in for the Unity player loop: scenes built by the host, messages by name, coroutines, Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal int lastFrame;
		internal bool done;
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		internal float until;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// The host's side of the player: registers scene builders, starts the first scene and runs frames.
	public static class Player
	{
		public const float FrameTime = 1f / 30f;

		static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Component> components = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Queue<KeyValuePair<string, bool>> pendingLoads = new Queue<KeyValuePair<string, bool>>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static int building;

		public static readonly List<string> LoadedScenes = new List<string>();

		// Exceptions thrown by game code in messages and coroutines (logged and survived, as Unity does).
		public static readonly List<Exception> Errors = new List<Exception>();

		internal static string CurrentScene { get; private set; }

		// Changes whenever an object is activated, deactivated, moved in the hierarchy, made a template or destroyed.
		internal static int HierarchyVersion;

		// Each frame, before Update, for the plug-in stand-ins that act over time on their own (the AdMob banner).
		internal static event Action FrameStarted;

		public static void RegisterScene(string name, Action build)
		{
			sceneBuilders[name] = build;
		}

		// Builds objects as a scene builder does: their Awake runs when the build is done, in creation order.
		public static void Build(Action build)
		{
			building++;
			try
			{
				build();
			}
			finally
			{
				building--;
			}
			if (building == 0)
			{
				AwakePending();
			}
		}

		// A template object outside every scene: it gets no messages until an instance of it is made.
		public static GameObject CreatePrefab(string name)
		{
			GameObject go = new GameObject(name);
			go.isTemplate = true;
			HierarchyVersion++;
			return go;
		}

		public static void LoadScene(string name)
		{
			Application.LoadLevel(name);
			ProcessLoads();
		}

		internal static void RequestLoad(string name, bool additive)
		{
			pendingLoads.Enqueue(new KeyValuePair<string, bool>(name, additive));
		}

		static void ProcessLoads()
		{
			while (pendingLoads.Count > 0)
			{
				KeyValuePair<string, bool> load = pendingLoads.Dequeue();
				if (!sceneBuilders.TryGetValue(load.Key, out Action build))
				{
					Debug.Log("Scene '" + load.Key + "' couldn't be loaded because it has not been added to the build settings");
					continue;
				}
				if (!load.Value)
				{
					foreach (GameObject go in objects.ToArray())
					{
						if (!go.destroyed && !go.isTemplate && !go.dontDestroyOnLoad && go.transform.parent == null)
						{
							DestroyNow(go);
						}
					}
					LoadedScenes.Clear();
					coroutines.RemoveAll(c => c.owner.destroyed);
				}
				LoadedScenes.Add(load.Key);
				CurrentScene = load.Key;
				Build(build);
				CurrentScene = LoadedScenes[0];
			}
		}

		// Everything gone, time back at zero: a fresh player (for tests).
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.destroyed && go.transform.parent == null)
				{
					DestroyNow(go);
				}
			}
			objects.Clear();
			components.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			pendingLoads.Clear();
			LoadedScenes.Clear();
			Errors.Clear();
			CurrentScene = null;
			Time.Reset();
			Input.Reset();
			Social.Reset();
			Unibiller.Reset();
			Prime31.AdMobAndroid.destroyBanner();
		}

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		internal static void Register(Component c)
		{
			components.Add(c);
		}

		// The enabled-or-not components of type T on live, active objects (for the physics step).
		internal static List<T> LiveComponents<T>() where T : Component
		{
			List<T> found = new List<T>();
			foreach (Component c in components)
			{
				if (c is T t && Alive(c))
				{
					found.Add(t);
				}
			}
			return found;
		}

		public static IEnumerable<GameObject> ActiveObjects()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.ActiveAndLive)
				{
					yield return go;
				}
			}
		}

		// One frame of 1/30 s.
		public static void Frame()
		{
			Time.Advance(FrameTime);
			Input.BeginFrame();
			RunDelayedDestroys(false);
			StartPass();
			FrameStarted?.Invoke();
			if (Time.timeScale > 0f)
			{
				// FixedUpdate and the physics step run exactly once per 1/30 s frame while time is
				// not paused, where Unity runs them as often as fixedDeltaTime fits into the
				// elapsed time, which can be zero or several times.
				Send("FixedUpdate");
				Physics2D.Step();
			}
			Send("Update");
			ResumeCoroutines(false);
			Send("LateUpdate");
			ResumeCoroutines(true);
			RunDelayedDestroys(true);
			ProcessLoads();
		}

		static bool Alive(Component c)
		{
			return !c.destroyed && c.owner.ActiveAndLive;
		}

		static void StartPass()
		{
			for (int i = 0; i < components.Count; i++)
			{
				Component c = components[i];
				if (c is MonoBehaviour mb && c.awoken && !c.started && mb.enabled && Alive(c))
				{
					c.started = true;
					if (Invoke(c, "Start") is IEnumerator routine)
					{
						mb.StartCoroutine(routine);
					}
				}
			}
		}

		static void Send(string message)
		{
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour mb && c.started && mb.enabled && Alive(c))
				{
					Invoke(c, message);
				}
			}
		}

		internal static void SendTrigger(Collider2D self, Collider2D other, string message)
		{
			if (self.destroyed || !self.owner.ActiveAndLive)
			{
				return;
			}
			foreach (Component c in self.owner.components.ToArray())
			{
				if (c is MonoBehaviour && c.awoken && !c.destroyed)
				{
					Invoke(c, message, 1, other);
				}
			}
		}

		static MethodInfo FindMessage(Type type, string message, int parameters)
		{
			if (!messageCache.TryGetValue(type, out Dictionary<string, MethodInfo> table))
			{
				messageCache[type] = table = new Dictionary<string, MethodInfo>();
			}
			if (!table.TryGetValue(message, out MethodInfo method))
			{
				for (Type t = type; t != null && method == null; t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == message && m.GetParameters().Length == parameters)
						{
							method = m;
							break;
						}
					}
				}
				table[message] = method;
			}
			return method;
		}

		static object Invoke(Component c, string message, int parameters = 0, object argument = null)
		{
			MethodInfo method = FindMessage(c.GetType(), message, parameters);
			if (method == null)
			{
				return null;
			}
			try
			{
				return method.Invoke(c, parameters == 0 ? null : new[] { argument });
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException, c.GetType().Name + "." + message);
				return null;
			}
		}

		static void Report(Exception e, string where)
		{
			Errors.Add(e);
			Console.WriteLine("Exception in " + where + ": " + e.GetType().Name + ": " + e.Message);
			Console.WriteLine(e.StackTrace);
		}

		// Awake for every component not yet awake on a live, active object, in creation order.
		static void AwakePending()
		{
			for (int i = 0; i < components.Count; i++)
			{
				Awaken(components[i]);
			}
		}

		static void Awaken(Component c)
		{
			if (!c.awoken && Alive(c))
			{
				c.awoken = true;
				if (c is MonoBehaviour)
				{
					// Unity follows Awake with OnEnable for enabled behaviours; nothing in this
					// player sends OnEnable or OnDisable.
					Invoke(c, "Awake");
				}
			}
		}

		// Outside a build, only what was just added, activated or instantiated wakes.
		static void AwakeHierarchy(GameObject go)
		{
			foreach (Component c in go.GetComponentsInChildren<Component>(true))
			{
				Awaken(c);
			}
		}

		internal static void OnComponentAdded(Component c)
		{
			if (building == 0)
			{
				Awaken(c);
			}
		}

		internal static void OnActivated(GameObject go)
		{
			if (building == 0 && go.IsLive)
			{
				AwakeHierarchy(go);
			}
		}

		internal static void OnDeactivated(GameObject go)
		{
			StopCoroutines(c => !c.owner.gameObject.activeInHierarchy);
		}

		internal static void OnReparented(GameObject go, bool wasActive, bool wasLive)
		{
			if (wasActive && wasLive && (!go.activeInHierarchy || !go.IsLive))
			{
				OnDeactivated(go);
			}
			else if (go.activeInHierarchy && go.IsLive && (!wasActive || !wasLive))
			{
				OnActivated(go);
			}
		}

		// Coroutines.
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(Predicate<Coroutine> match)
		{
			foreach (Coroutine co in coroutines)
			{
				if (match(co))
				{
					co.done = true;
				}
			}
			coroutines.RemoveAll(c => c.done);
		}

		static void Advance(Coroutine co)
		{
			co.lastFrame = Time.frameCount;
			co.waitingOn = null;
			while (co.stack.Count > 0)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Report(e, co.owner.GetType().Name + " coroutine");
					co.done = true;
					return;
				}
				if (co.done)
				{
					return;
				}
				if (!more)
				{
					co.stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				if (current is WaitForSeconds wait)
				{
					wait.until = Time.time + wait.seconds;
				}
				co.waitingOn = current;
				return;
			}
			co.done = true;
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.waitingOn;
			if (w is WaitForEndOfFrame)
			{
				return endOfFrame;
			}
			if (endOfFrame || co.lastFrame == Time.frameCount)
			{
				return false;
			}
			if (w is WaitForSeconds wait)
			{
				return Time.time >= wait.until;
			}
			if (w is Coroutine other)
			{
				return other.done;
			}
			if (w is WWW www)
			{
				return www.isDone;
			}
			return true;
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || co.owner.destroyed)
				{
					co.done = true;
					continue;
				}
				if (Ready(co, endOfFrame))
				{
					Advance(co);
				}
			}
			coroutines.RemoveAll(c => c.done);
		}

		// Destroy.
		internal static void ScheduleDestroy(Object obj, float t)
		{
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, t <= 0f ? -1f : Time.time + t));
		}

		static void RunDelayedDestroys(bool endOfFrame)
		{
			foreach (KeyValuePair<Object, float> entry in destroyQueue.ToArray())
			{
				if (entry.Value < 0f ? endOfFrame : Time.time >= entry.Value)
				{
					destroyQueue.Remove(entry);
					if (entry.Key is GameObject go)
					{
						DestroyNow(go);
					}
					else if (entry.Key is Component c && !c.destroyed)
					{
						DestroyComponent(c);
					}
					else
					{
						entry.Key.destroyed = true;
					}
				}
			}
		}

		static void DestroyNow(GameObject go)
		{
			if (go.destroyed)
			{
				return;
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				DestroyNow(child.gameObject);
			}
			// Out of the lists while still alive: List.Remove compares with Equals, and destroyed objects all equal null
			Transform parent = go.transform.parent;
			if ((object)parent != null)
			{
				parent.children.Remove(go.transform);
			}
			objects.Remove(go);
			foreach (Component c in go.components.ToArray())
			{
				DestroyComponent(c);
			}
			go.destroyed = true;
			HierarchyVersion++;
		}

		static void DestroyComponent(Component c)
		{
			if (c.awoken && c is MonoBehaviour)
			{
				Invoke(c, "OnDestroy");
			}
			components.Remove(c);
			if (!(c is Transform))
			{
				c.owner.components.Remove(c);
			}
			c.destroyed = true;
			foreach (Coroutine co in coroutines)
			{
				if (co.owner == c || co.owner.destroyed)
				{
					co.done = true;
				}
			}
		}

		// Instantiate: clone the hierarchy, copy serialized fields, remap references inside the clone.
		internal static Object Clone(Object original)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null or not a GameObject or Component.");
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			building++;
			GameObject clone = CloneObject(source, null, map);
			clone.name = source.name + "(Clone)";
			// Position and scale are set from the source's world values, but the rotation stays
			// the source's local one set in CloneObject, while Unity's clone keeps the source's
			// world rotation.
			clone.transform.localPosition = source.transform.position;
			clone.transform.localScale = source.transform.lossyScale;
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component from)
				{
					CopyFields(from, pair.Value, from.GetType(), map);
				}
			}
			building--;
			if (building == 0)
			{
				AwakeHierarchy(clone);
			}
			return map[original];
		}

		static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name);
			go.tag = source.tag;
			go.layer = source.layer;
			go.activeSelfValue = source.activeSelfValue;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localEulerAngles = source.transform.localEulerAngles;
			go.transform.localScale = source.transform.localScale;
			if (parent != null)
			{
				go.transform.SetParent(parent, false);
			}
			foreach (Component c in source.components)
			{
				if (!(c is Transform))
				{
					map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
				}
			}
			foreach (Transform child in source.transform.children)
			{
				CloneObject(child.gameObject, go.transform, map);
			}
			return go;
		}

		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType))
					{
						yield return f;
					}
				}
			}
		}

		static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields(type))
			{
				if (TryCopy(f.GetValue(from), f.FieldType, map, out object value))
				{
					f.SetValue(to, value);
				}
			}
		}

		// Unity's serialization rules: values, strings, Objects (remapped), arrays and lists of those, [Serializable] classes.
		static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, out object copy)
		{
			copy = value;
			// A null field of a [Serializable] class, array or list type stays null in the clone,
			// where Unity's serializer gives such fields a new empty instance.
			if (value == null || type.IsValueType || type == typeof(string))
			{
				return true;
			}
			if (value is Object obj)
			{
				if (map.TryGetValue(obj, out Object mapped))
				{
					copy = mapped;
				}
				return true;
			}
			if (type.IsArray)
			{
				Array source = (Array)value;
				Array target = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					if (TryCopy(source.GetValue(i), type.GetElementType(), map, out object item))
					{
						target.SetValue(item, i);
					}
				}
				copy = target;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList target = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					TryCopy(item, type.GetGenericArguments()[0], map, out object itemCopy);
					target.Add(itemCopy);
				}
				copy = target;
				return true;
			}
			if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsGenericType)
			{
				copy = Activator.CreateInstance(type, true);
				CopyFields(value, copy, type, map);
				return true;
			}
			return false;
		}
	}
}
