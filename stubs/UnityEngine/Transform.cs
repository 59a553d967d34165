// Stand-in for Unity's Transform: parent and children, local and world position, scale and z rotation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// World points come from the parent chain by scale, a turn about z only and an offset, where
	/// Unity composes full rotations; reparenting with worldPositionStays carries over world
	/// position, scale and z angle alone.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;

		[SerializeField]
		Vector3 position_local;
		[SerializeField]
		Vector3 euler_local;
		[SerializeField]
		Vector3 scale_local = Vector3.one;

		public Vector3 localPosition
		{
			get { return position_local; }
			set { position_local = value; }
		}

		// Kept in [0, 360) as Unity gives them back
		public Vector3 localEulerAngles
		{
			get { return euler_local; }
			set { euler_local = new Vector3(Degrees(value.x), Degrees(value.y), Degrees(value.z)); }
		}

		static float Degrees(float angle)
		{
			angle %= 360f;
			return angle < 0f ? angle + 360f : angle;
		}

		public Vector3 localScale
		{
			get { return scale_local; }
			set { scale_local = value; }
		}

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get { return parentTransform == null ? this : parentTransform.root; }
		}

		// World z rotation in degrees (rotation about x and y is not modelled).
		internal float WorldAngle
		{
			get { return euler_local.z + (parentTransform == null ? 0f : parentTransform.WorldAngle); }
		}

		public Vector3 lossyScale
		{
			get { return parentTransform == null ? scale_local : Vector3.Scale(parentTransform.lossyScale, scale_local); }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? position_local : parentTransform.TransformPoint(position_local); }
			set { position_local = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 s = Vector3.Scale(lossyScale, p);
			float a = WorldAngle * Mathf.Deg2Rad;
			float c = Mathf.Cos(a), sn = Mathf.Sin(a);
			return position + new Vector3(s.x * c - s.y * sn, s.x * sn + s.y * c, s.z);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 d = p - position;
			float a = -WorldAngle * Mathf.Deg2Rad;
			float c = Mathf.Cos(a), sn = Mathf.Sin(a);
			Vector3 r = new Vector3(d.x * c - d.y * sn, d.x * sn + d.y * c, d.z);
			Vector3 s = lossyScale;
			return new Vector3(Divide(r.x, s.x), Divide(r.y, s.y), Divide(r.z, s.z));
		}

		static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		/// <summary>
		/// Unlike Unity, which refuses a parent that is this transform or one of its descendants,
		/// this stub checks neither case.
		/// </summary>
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 worldPosition = position;
			float worldAngle = WorldAngle;
			Vector3 worldScale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			bool wasLive = gameObject.IsLive;
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
			}
			parentTransform = newParent;
			Player.HierarchyVersion++;
			if (newParent != null)
			{
				newParent.children.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPosition;
				Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
				scale_local = new Vector3(Divide(worldScale.x, ps.x), Divide(worldScale.y, ps.y), Divide(worldScale.z, ps.z));
				euler_local.z = Degrees(worldAngle - (newParent == null ? 0f : newParent.WorldAngle));
			}
			Player.OnReparented(gameObject, wasActive, wasLive);
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				t = t.children.Find(c => c.name == part);
				if (t == null)
				{
					return null;
				}
			}
			return t;
		}

		public Transform FindChild(string n)
		{
			return Find(n);
		}

		public void Rotate(Vector3 eulers)
		{
			localEulerAngles = euler_local + eulers;
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle));
		}

		public IEnumerator GetEnumerator()
		{
			return new List<Transform>(children).GetEnumerator();
		}
	}
}
