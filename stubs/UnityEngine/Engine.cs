// Stands in for the engine's player loop and object lifecycle (the part of the Unity runtime that calls the
// scripts): frames stepped one at a time, messages found by name, coroutines, Invoke timers, deferred
// Destroy, scene loading by number, and the blank placeholders a scene or prefab would have wired.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		public static bool QuitRequested;
		public static readonly List<string> Log = new List<string>();
		public static readonly List<Exception> Exceptions = new List<Exception>();
		// "ClassName.FieldName" of reference fields that the scene leaves null (the scripts assign them).
		public static readonly HashSet<string> KeepNull = new HashSet<string>();
		// Called for each component loaded from a scene or prefab once its placeholders are filled, before it
		// wakes: the host sets there what the scene or prefab would hold (its tweens' finished callbacks).
		public static Action<Component> Loaded;
		const int PlaceholderDepth = 6;

		internal class Invocation
		{
			internal MonoBehaviour owner;
			internal string method;
			internal double due;
			internal float repeat;
			internal int frame;
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static int pendingScene = -1;
		static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
		static readonly Dictionary<string, GameObject> templates = new Dictionary<string, GameObject>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly Dictionary<Type, List<FieldInfo>> fields = new Dictionary<Type, List<FieldInfo>>();
		static List<Action> posted = new List<Action>();
		static readonly object postLock = new object();
		static double clock;
		static bool loading;

		// ---- the player loop ----

		public static void Step(float dt)
		{
			// No FixedUpdate message or physics step runs here, unlike Unity; a coroutine yielding
			// WaitForFixedUpdate simply resumes on a later frame, as after a null yield.
			Time.frameCount++;
			Time.unscaledDeltaTime = dt;
			Time.deltaTime = dt * Time.timeScale;
			clock += Time.deltaTime;
			Time.time = (float)clock;
			Time.unscaledTime += dt;
			// Grows by the stepped dt rather than by wall-clock time as in Unity, so a 0.5 step
			// adds exactly 0.5.
			Time.realtimeSinceStartup += dt;
			Input.NextFrame();

			List<Action> now;
			lock (postLock) { now = posted; posted = new List<Action>(); }
			foreach (Action a in now) Guard(a);

			List<MonoBehaviour> live = LiveBehaviours();
			foreach (MonoBehaviour mb in live) if (!mb.started && Alive(mb)) { mb.started = true; Call(mb, "Start"); }
			foreach (MonoBehaviour mb in live)
			{
				if (!Alive(mb)) continue;
				if (!mb.started) { mb.started = true; Call(mb, "Start"); }
				Call(mb, "Update");
			}
			RunInvokes();
			RunCoroutines(false);
			foreach (MonoBehaviour mb in live) if (Alive(mb)) Call(mb, "LateUpdate");
			RunCoroutines(true);
			ProcessDestroys();
			if (pendingScene >= 0) LoadScene();
		}

		public static void Post(Action a) { lock (postLock) posted.Add(a); }

		public static void PressKeys(string line) { Input.lines.Enqueue(line); }

		// Sends a message (OnApplicationPause, OnApplicationFocus, ...) to every script on an active object.
		public static void Broadcast(string message, params object[] args)
		{
			foreach (GameObject go in objects.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.components.ToArray())
						if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, message, args);
		}

		public static void RegisterScene(int index, Action build) { scenes[index] = build; }

		public static void Reset()
		{
			// Objects are only marked destroyed: no OnDisable or OnDestroy runs, unlike when Unity
			// unloads a scene.
			foreach (GameObject go in objects) Kill(go);
			foreach (GameObject go in templates.Values) Kill(go);
			objects.Clear();
			templates.Clear();
			pendingDestroy.Clear();
			coroutines.Clear();
			invokes.Clear();
			lock (postLock) { scenes.Clear(); posted.Clear(); }
			pendingScene = -1;
			loading = false;
			clock = 0;
			Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Input.Clear();
			QuitRequested = false;
			lock (Log) Log.Clear();
			Exceptions.Clear();
			PlayerPrefs.Unload();
			Application.ResetPath();
			Social.SignOut();
		}

		static void Kill(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components) c.destroyed = true;
		}

		static bool Alive(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

		static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects)
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is MonoBehaviour mb && mb.awoken && mb.enabled) list.Add(mb);
			return list;
		}

		static void LoadScene()
		{
			int index = pendingScene;
			pendingScene = -1;
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && ReferenceEquals(go.transform.parent, null) && !go.keepOnLoad) DestroyNow(go);
			ProcessDestroys();
			if (!scenes.TryGetValue(index, out Action build))
			{
				Debug.LogError("Scene with build index " + index + " couldn't be loaded: it is not registered");
				return;
			}
			// As in the engine, every object of the scene exists before the first Awake runs.
			loading = true;
			try { Guard(build); }
			finally { loading = false; }
			foreach (GameObject go in objects.ToArray())
				if (ReferenceEquals(go.transform.parent, null)) Wake(go, false);
		}

		// ---- messages ----

		internal static MethodInfo FindMethod(Type type, string name, int argc)
		{
			if (methods.TryGetValue((type, name, argc), out MethodInfo found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition) { found = m; break; }
			return methods[(type, name, argc)] = found;
		}

		internal static object Run(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			if (m == null) return null;
			try { return m.Invoke(mb, args); }
			catch (TargetInvocationException e) { Report(e.InnerException); }
			return null;
		}

		// Calls a message method by name (private too, base classes too); a coroutine form is started.
		internal static bool Call(MonoBehaviour mb, string name, params object[] args)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
			if (m == null && args.Length > 0) { m = FindMethod(mb.GetType(), name, 0); args = new object[0]; }
			if (m == null) return false;
			if (Run(mb, m, args) is IEnumerator e) StartCoroutine(mb, e);
			return true;
		}

		static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e) { Report(e); }
		}

		static void Report(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogException(e);
		}

		// ---- lifecycle ----

		internal static Component Add(GameObject go, Type type, bool fill)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c._go = go;
			go.components.Add(c);
			if (fill) Fill(c, go.depth);
			if (c is MonoBehaviour mb && go.activeInHierarchy && !loading)
			{
				mb.awoken = true;
				Call(mb, "Awake");
				if (mb.enabled && go.activeInHierarchy && !mb.destroyed) Call(mb, "OnEnable");
			}
			return c;
		}

		// Awake for scripts not yet awake in the active part of the tree; OnEnable too when the tree has just
		// become active.
		internal static void Wake(GameObject go, bool activation = true)
		{
			if (loading || !go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed || !go.activeInHierarchy) continue;
				if (!mb.awoken)
				{
					mb.awoken = true;
					Call(mb, "Awake");
					if (mb.enabled && go.activeInHierarchy && !mb.destroyed) Call(mb, "OnEnable");
				}
				else if (activation && mb.enabled) Call(mb, "OnEnable");
			}
			foreach (Transform child in go.transform.children.ToArray()) Wake(child.gameObject, activation);
		}

		// The tree under go has just become inactive: OnDisable, and its coroutines stop.
		internal static void Deactivated(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
				{
					if (mb.enabled) Call(mb, "OnDisable");
					coroutines.RemoveAll(co => ReferenceEquals(co.owner, mb));
				}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf) Deactivated(child.gameObject);
		}

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject go)
			{
				if (go.activeInHierarchy) Deactivated(go);
				List<GameObject> tree = new List<GameObject>();
				Collect(go, tree);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
				Transform p = go.transform.parent;
				if (!ReferenceEquals(p, null)) p.children.Remove(go.transform);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components) Forget(c);
					g.destroyed = true;
					objects.Remove(g);
				}
			}
			else if (o is Component c)
			{
				// Unity logs an error when asked to destroy a Transform; here the call just does
				// nothing.
				if (c is Transform) return;
				if (c is MonoBehaviour mb && mb.awoken)
				{
					if (mb.enabled && c.gameObject.activeInHierarchy) Call(mb, "OnDisable");
					Call(mb, "OnDestroy");
				}
				c.gameObject.components.Remove(c);
				Forget(c);
			}
			else o.destroyed = true;
		}

		static void Forget(Component c)
		{
			c.destroyed = true;
			coroutines.RemoveAll(co => ReferenceEquals(co.owner, c));
			invokes.RemoveAll(i => ReferenceEquals(i.owner, c));
		}

		static void Collect(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.children) Collect(child.gameObject, tree);
		}

		static void ProcessDestroys()
		{
			while (pendingDestroy.Count > 0)
			{
				Object[] now = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in now) DestroyNow(o);
			}
		}

		internal static IEnumerable<Object> Find(Type type)
		{
			for (int i = 0; i < objects.Count; i++)
			{
				GameObject go = objects[i];
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				else foreach (Component c in go.components.ToArray()) if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
			}
		}

		// ---- coroutines and Invoke ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Report(e); more = false; }
			if (!more || !coroutines.Contains(c))
			{
				c.done = true;
				coroutines.Remove(c);
				return;
			}
			object y = c.routine.Current;
			c.frame = Time.frameCount;
			c.waitFor = null;
			c.endOfFrame = y is WaitForEndOfFrame;
			c.resumeTime = y is WaitForSeconds w ? (float)(clock + w.seconds) : -1f;
			if (y is Coroutine other) c.waitFor = other;
			else if (y is IEnumerator nested)
			{
				Coroutine child = new Coroutine { owner = c.owner, routine = nested };
				c.waitFor = child;
				coroutines.Add(child);
				Advance(child);
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done || !coroutines.Contains(c) || c.endOfFrame != endOfFrame) continue;
				bool ready = c.waitFor is Coroutine w ? w.done
					: endOfFrame ? c.frame <= Time.frameCount
					: Time.frameCount > c.frame && (c.resumeTime < 0 || clock + 1e-6 >= c.resumeTime);
				if (ready) Advance(c);
			}
		}

		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (!invokes.Contains(i) || i.frame >= Time.frameCount || clock + 1e-6 < i.due) continue;
				if (i.repeat < 0) invokes.Remove(i);
				else i.due += i.repeat;
				MethodInfo m = FindMethod(i.owner.GetType(), i.method, 0);
				if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
				else Run(i.owner, m, new object[0]);
			}
		}

		// ---- scenes, prefabs and placeholders ----

		// Creates an object as a scene holds it: components added, placeholders filled, then activated.
		public static GameObject CreateSceneObject(string name, params Type[] components)
		{
			GameObject go = new GameObject(name);
			go.activeSelfFlag = false;
			foreach (Type t in components) Add(go, t, false);
			LoadFromScene(go);
			go.SetActive(true);
			return go;
		}

		// Marks the object (and its children) as loaded from a scene and fills their null reference fields.
		public static void LoadFromScene(GameObject go)
		{
			List<GameObject> tree = new List<GameObject>();
			Collect(go, tree);
			foreach (GameObject g in tree)
			{
				g.placeholder = true;
				foreach (Component c in g.components.ToArray()) Fill(c, g.depth);
			}
		}

		// The fields the engine would serialize: public or [SerializeField], not static, readonly or [NonSerialized].
		static List<FieldInfo> SerializedFields(Type type)
		{
			if (fields.TryGetValue(type, out List<FieldInfo> list)) return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
						list.Add(f);
			return fields[type] = list;
		}

		static void Fill(Component c, int depth)
		{
			if (c is Transform) return;
			foreach (FieldInfo f in SerializedFields(c.GetType()))
			{
				if (f.GetValue(c) != null || KeepNull.Contains(f.DeclaringType.Name + "." + f.Name) || KeepNull.Contains(c.GetType().Name + "." + f.Name))
					continue;
				Type t = f.FieldType;
				object v = null;
				if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
				else if (!typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)) continue;
				else if (f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)))
					v = Template(f, t);
				else v = Placeholder(c.gameObject, f.Name, t, depth + 1);
				if (v != null) f.SetValue(c, v);
			}
			if (Loaded != null) Loaded(c);
		}

		static object Placeholder(GameObject owner, string name, Type t, int depth)
		{
			if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t))
			{
				Object art = (Object)Activator.CreateInstance(t, true);
				art.name = name;
				return art;
			}
			// Past PlaceholderDepth levels of nested placeholders the reference is left null,
			// which stops types whose fields lead back to themselves from growing without end.
			if (depth > PlaceholderDepth) return null;
			// A reference to a component of a type that an ancestor holds is taken to be that ancestor's.
			if (t != typeof(GameObject) && t != typeof(Transform))
				for (Transform p = owner.transform.parent; !ReferenceEquals(p, null); p = p.parent)
					foreach (Component c in p.gameObject.components)
						if (t.IsInstanceOfType(c)) return c;
			GameObject child = new GameObject(name) { placeholder = true, depth = depth };
			child.activeSelfFlag = false;
			child.transform.SetParent(owner.transform, false);
			object result = child;
			if (t == typeof(Transform)) result = child.transform;
			else if (t != typeof(GameObject))
			{
				Component comp = Add(child, t, false);
				Fill(comp, depth);
				result = comp;
			}
			child.activeSelfFlag = true;
			Wake(child);
			return result;
		}

		// A prefab template: one per field, never alive, cloned by Instantiate; filled when cloned.
		static object Template(FieldInfo f, Type t)
		{
			string key = f.DeclaringType.FullName + "." + f.Name;
			if (!templates.TryGetValue(key, out GameObject go))
			{
				go = new GameObject(f.Name, true) { placeholder = true };
				if (t != typeof(GameObject)) Add(go, t, false);
				templates[key] = go;
			}
			return t == typeof(GameObject) ? go : (object)go.GetComponent(t);
		}

		internal static Object Clone(Object original, Transform parent)
		{
			if (!(original is GameObject) && !(original is Component))
				return original.CloneShallow();
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>();
			List<(Component, Component)> pairs = new List<(Component, Component)>();
			GameObject root = CloneTree(src, map, pairs);
			root.name = src.name + "(Clone)";
			foreach ((Component from, Component to) in pairs)
			{
				foreach (FieldInfo f in SerializedFields(from.GetType())) f.SetValue(to, Remap(f.GetValue(from), map) ?? Blank(f.FieldType));
				if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
			}
			foreach ((Component from, Component to) in pairs) if (to.gameObject.placeholder) Fill(to, to.gameObject.depth);
			if (!ReferenceEquals(parent, null)) root.transform.SetParent(parent, false);
			root.activeSelfFlag = src.activeSelfFlag;
			Wake(root);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			GameObject dst = new GameObject(src.name) { layer = src.layer, tag = src.tag, placeholder = src.placeholder, depth = src.depth };
			dst.activeSelfFlag = false;
			dst.transform.localPosition = src.transform.localPosition;
			dst.transform.localRotation = src.transform.localRotation;
			dst.transform.localScale = src.transform.localScale;
			map[src] = dst;
			map[src.transform] = dst.transform;
			foreach (Component c in src.components)
			{
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n._go = dst;
				dst.components.Add(n);
				map[c] = n;
				pairs.Add((c, n));
			}
			foreach (Transform child in src.transform.children)
			{
				GameObject d = CloneTree(child.gameObject, map, pairs);
				d.transform.SetParent(dst.transform, false);
				d.activeSelfFlag = child.gameObject.activeSelfFlag;
			}
			return dst;
		}

		// A prefab's field of a plain [Serializable] script class is never null: the engine's serializer keeps
		// an instance there (a card's Creature before the card is given its own).
		static object Blank(Type t)
		{
			if (!t.IsClass || t.IsArray || !t.IsSerializable || t.Namespace != null || typeof(Object).IsAssignableFrom(t)) return null;
			return t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		static object Remap(object v, Dictionary<object, object> map)
		{
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			if (v is Array a)
			{
				Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
				return copy;
			}
			if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in l) copy.Add(Remap(e, map));
				return copy;
			}
			return v;
		}
	}
}
