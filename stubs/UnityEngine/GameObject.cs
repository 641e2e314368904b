// Stands in for UnityEngine.GameObject: active flags, the component list, SendMessage by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool keepOnLoad;
		internal bool template;     // prefab template: never alive, not in the scene
		internal bool placeholder;  // loaded from a scene/prefab: GetComponent<T> adds a blank T
		internal int depth;         // placeholder nesting depth
		Transform _transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool template)
		{
			this.name = name;
			this.template = template;
			_transform = new Transform();
			_transform._go = this;
			components.Add(_transform);
			if (!template) Engine.objects.Add(this);
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy
		{
			get
			{
				if (!activeSelfFlag || template || destroyed) return false;
				Transform p = _transform.parent;
				return ReferenceEquals(p, null) || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			bool was = activeInHierarchy;
			activeSelfFlag = value;
			if (was && !activeInHierarchy) Engine.Deactivated(this);
			else if (!was && activeInHierarchy) Engine.Wake(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) { return Engine.Add(this, type, false); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			// Unity's GetComponent never adds a component and returns null when none matches.
			// Here, a placeholder object instead gains a new blank component of any concrete
			// Component type it is asked for.
			if (placeholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Component))
				return Engine.Add(this, type, true);
			return null;
		}
		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components) if (c is T t) list.Add(t);
			return list.ToArray();
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : GetComponent<T>();  // a placeholder adds a blank T
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.components) if (c is T t) list.Add(t);
			foreach (Transform child in go._transform.children) Collect(child.gameObject, includeInactive, list);
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = _transform; !ReferenceEquals(t, null); t = t.parent)
				foreach (Component c in t.gameObject.components) if (c is T found) return found;
			return GetComponent<T>();  // a placeholder adds a blank T
		}

		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && Engine.Call(mb, methodName, value)) received = true;
			if (!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}
}
