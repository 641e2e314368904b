// Stands in for UnityEngine.Component, Behaviour and MonoBehaviour (coroutines, Invoke by method name),
// and the engine components the scripts name (AudioSource, Camera) and art assets (AudioClip, Texture).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject _go;

		public GameObject gameObject { get { return _go; } }
		public Transform transform { get { return _go?.transform; } }
		public string tag { get { return _go.tag; } set { _go.tag = value; } }

		public T GetComponent<T>() { return _go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return _go.GetComponent(type); }
		public T[] GetComponents<T>() { return _go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return _go.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return _go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return _go.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return _go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return _go.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (this is MonoBehaviour mb && mb.awoken && _go != null && _go.activeInHierarchy)
					Engine.Call(mb, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public void StopCoroutine(IEnumerator routine) { Engine.coroutines.RemoveAll(c => ReferenceEquals(c.owner, this) && c.routine == routine); }
		public void StopAllCoroutines() { Engine.coroutines.RemoveAll(c => ReferenceEquals(c.owner, this)); }

		public void Invoke(string methodName, float time) { Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, due = Time.time + time, repeat = -1, frame = Time.frameCount }); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, due = Time.time + time, repeat = repeatRate, frame = Time.frameCount }); }
		public void CancelInvoke() { Engine.invokes.RemoveAll(i => ReferenceEquals(i.owner, this)); }
	}

	public class AudioClip : Object { }
	public class Texture : Object { }

	public class AudioSource : Behaviour
	{
		public float volume { get; set; } = 1f;
		/// <summary>
		/// Plays nothing here; Unity plays the clip.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public class Camera : Behaviour
	{
		public Vector3 ViewportToScreenPoint(Vector3 position) { return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z); }
		/// <summary>
		/// Maps as a fixed view two world units tall centred on the camera, so screen (1280, 720)
		/// gives the camera's x + 1.78 and y + 1, and z passes through unchanged; Unity uses the
		/// camera's own projection and depth.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float unit = Screen.height / 2f;
			Vector3 p = transform.position;
			return new Vector3(p.x + (position.x - Screen.width / 2f) / unit, p.y + (position.y - Screen.height / 2f) / unit, position.z);
		}
	}
}
