// Stands in for UnityEngine.Transform: the hierarchy (parent, children) and positions. World position is
// the parent's world position plus the local position (no parent rotation or scale is applied).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Quaternion localRotation { get; set; } = Quaternion.identity;

		internal Transform() { }

		public Transform parent { get { return _parent; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, _parent)) return;
			Vector3 world = position;
			bool was = gameObject.activeInHierarchy;
			if (!ReferenceEquals(_parent, null)) _parent.children.Remove(this);
			_parent = p;
			if (!ReferenceEquals(p, null)) p.children.Add(this);
			// Only the world position survives the re-parent here; Unity with worldPositionStays
			// also keeps the world rotation and scale.
			if (worldPositionStays) position = world;
			bool now = gameObject.activeInHierarchy;
			if (was && !now) Engine.Deactivated(gameObject);
			else if (!was && now) Engine.Wake(gameObject);
		}

		public Transform root { get { return ReferenceEquals(_parent, null) ? this : _parent.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public Vector3 position
		{
			get { return ReferenceEquals(_parent, null) ? localPosition : _parent.position + localPosition; }
			set { localPosition = ReferenceEquals(_parent, null) ? value : value - _parent.position; }
		}
		public Quaternion rotation
		{
			get { return ReferenceEquals(_parent, null) ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = ReferenceEquals(_parent, null) ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public void Rotate(Vector3 eulerAngles) { localRotation = localRotation * Quaternion.Euler(eulerAngles); }
		/// <summary>
		/// Both methods add or subtract the position alone, while Unity's TransformPoint and
		/// InverseTransformPoint also apply rotation and scale.
		/// </summary>
		public Vector3 InverseTransformPoint(Vector3 position) { return position - this.position; }
		public Vector3 TransformPoint(Vector3 position) { return this.position + position; }
	}
}
