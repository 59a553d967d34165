// Stand-in for Unity's orthographic Camera, 3D box picking (Physics.Raycast) and 2D triggers (Collider2D, Rigidbody2D).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// Half the view's height in world units (1 unit = 1 pixel at the native 600x960).
		public float orthographicSize = 480f;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Player.ActiveObjects())
				{
					if (go.tag == "MainCamera")
					{
						Camera c = go.GetComponent<Camera>();
						if (c != null && c.enabled)
						{
							return c;
						}
					}
				}
				return null;
			}
		}

		float UnitsPerPixel
		{
			get { return orthographicSize * 2f / Screen.height; }
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 p = transform.position;
			float u = UnitsPerPixel;
			// The ray always points along +z from the camera's position, ignoring the camera's
			// rotation and the point's z, where Unity builds it from the camera's orientation.
			return new Ray(new Vector3(p.x + (position.x - Screen.width / 2f) * u, p.y + (position.y - Screen.height / 2f) * u, p.z), new Vector3(0f, 0f, 1f));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 p = transform.position;
			float u = UnitsPerPixel;
			// The camera's rotation is ignored here as well.
			return new Vector3((position.x - p.x) / u + Screen.width / 2f, (position.y - p.y) / u + Screen.height / 2f, position.z - p.z);
		}
	}

	public class Collider : Component
	{
		[SerializeField]
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		internal virtual Bounds WorldBounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!isEnabled)
			{
				return false;
			}
			Bounds b = WorldBounds;
			float near = 0f, far = maxDistance;
			for (int axis = 0; axis < 3; axis++)
			{
				float o = axis == 0 ? ray.origin.x : axis == 1 ? ray.origin.y : ray.origin.z;
				float d = axis == 0 ? ray.direction.x : axis == 1 ? ray.direction.y : ray.direction.z;
				float lo = axis == 0 ? b.min.x : axis == 1 ? b.min.y : b.min.z;
				float hi = axis == 0 ? b.max.x : axis == 1 ? b.max.y : b.max.z;
				if (Math.Abs(d) < 1E-06f)
				{
					if (o < lo || o > hi)
					{
						return false;
					}
					continue;
				}
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
				if (near > far)
				{
					return false;
				}
			}
			hitInfo.collider = this;
			hitInfo.distance = near;
			hitInfo.point = ray.GetPoint(near);
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override Bounds WorldBounds
		{
			get
			{
				// These bounds stay axis-aligned and ignore the object's rotation, unlike Unity's
				// BoxCollider, which turns with its transform.
				Vector3 s = Vector3.Scale(transform.lossyScale, size);
				return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (GameObject go in Player.ActiveObjects())
			{
				if ((layerMask & (1 << go.layer)) == 0)
				{
					continue;
				}
				foreach (Collider c in go.GetComponents<Collider>())
				{
					if (c.Raycast(ray, out RaycastHit hit, maxDistance) && (!found || hit.distance < hitInfo.distance))
					{
						hitInfo = hit;
						found = true;
					}
				}
			}
			return found;
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;

		internal Vector2 WorldCenter
		{
			get { return transform.TransformPoint(offset); }
		}

		internal float Scale
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return Math.Max(Math.Abs(s.x), Math.Abs(s.y));
			}
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1f, 1f);

		internal Vector2 HalfSize
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Vector2(Math.Abs(size.x * s.x) / 2f, Math.Abs(size.y * s.y) / 2f);
			}
		}
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity;
		public bool isKinematic;
		public float mass = 1f;
		public float gravityScale = 1f;

		public void AddForce(Vector2 force)
		{
			velocity += force * (Time.fixedDeltaTime / mass);
		}

		public void AddTorque(float torque)
		{
			// Torque is divided by mass, where Unity divides it by the body's rotational inertia.
			angularVelocity += torque * (Time.fixedDeltaTime / mass);
		}
	}

	// Each fixed step: simple motion for rigid bodies, then trigger contacts between 2D colliders.
	public static class Physics2D
	{
		/// <summary>
		/// Unity's default gravity is (0, -9.81); this stub starts at -981, in the pixel-sized
		/// units of the camera above.
		/// </summary>
		public static Vector2 gravity = new Vector2(0f, -981f);

		static readonly Dictionary<long, KeyValuePair<Collider2D, Collider2D>> contacts = new Dictionary<long, KeyValuePair<Collider2D, Collider2D>>();

		internal static void Step()
		{
			float dt = Time.fixedDeltaTime * Time.timeScale;
			foreach (Rigidbody2D body in Player.LiveComponents<Rigidbody2D>())
			{
				if (!body.isKinematic)
				{
					body.velocity += gravity * (body.gravityScale * dt);
					body.transform.position += (Vector3)(body.velocity * dt);
					body.transform.localEulerAngles += new Vector3(0f, 0f, body.angularVelocity * dt);
				}
			}

			// Sweep along x: only colliders whose x extents meet can touch
			List<Collider2D> colliders = Player.LiveComponents<Collider2D>().FindAll(c => c.enabled);
			Dictionary<Collider2D, Vector2> centres = new Dictionary<Collider2D, Vector2>();
			Dictionary<Collider2D, float> reach = new Dictionary<Collider2D, float>();
			foreach (Collider2D c in colliders)
			{
				centres[c] = c.WorldCenter;
				reach[c] = c is CircleCollider2D circle ? circle.radius * circle.Scale : c is BoxCollider2D box ? box.HalfSize.x : 0f;
			}
			colliders.Sort((a, b) => (centres[a].x - reach[a]).CompareTo(centres[b].x - reach[b]));

			// Only pairs with a trigger are found, without needing a Rigidbody2D on either, and
			// solid colliders never push apart; Unity resolves solid contacts, wants a rigidbody
			// in a trigger pair, and also sends OnTriggerStay2D each step, which this stub never
			// does.
			HashSet<long> touching = new HashSet<long>();
			List<KeyValuePair<Collider2D, Collider2D>> entered = new List<KeyValuePair<Collider2D, Collider2D>>();
			for (int i = 0; i < colliders.Count; i++)
			{
				Collider2D a = colliders[i];
				float right = centres[a].x + reach[a];
				for (int j = i + 1; j < colliders.Count && centres[colliders[j]].x - reach[colliders[j]] <= right; j++)
				{
					Collider2D b = colliders[j];
					if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Overlap(a, b))
					{
						long key = Key(a, b);
						touching.Add(key);
						if (!contacts.ContainsKey(key))
						{
							contacts[key] = new KeyValuePair<Collider2D, Collider2D>(a, b);
							entered.Add(contacts[key]);
						}
					}
				}
			}
			foreach (KeyValuePair<long, KeyValuePair<Collider2D, Collider2D>> contact in new List<KeyValuePair<long, KeyValuePair<Collider2D, Collider2D>>>(contacts))
			{
				if (!touching.Contains(contact.Key))
				{
					contacts.Remove(contact.Key);
					Collider2D a = contact.Value.Key, b = contact.Value.Value;
					if (!a.destroyed && !b.destroyed)
					{
						Player.SendTrigger(a, b, "OnTriggerExit2D");
						Player.SendTrigger(b, a, "OnTriggerExit2D");
					}
				}
			}
			foreach (KeyValuePair<Collider2D, Collider2D> pair in entered)
			{
				Player.SendTrigger(pair.Key, pair.Value, "OnTriggerEnter2D");
				Player.SendTrigger(pair.Value, pair.Key, "OnTriggerEnter2D");
			}
		}

		static long Key(Collider2D a, Collider2D b)
		{
			return ((long)Math.Min(a.id, b.id) << 32) | (uint)Math.Max(a.id, b.id);
		}

		static bool Overlap(Collider2D a, Collider2D b)
		{
			if (a is CircleCollider2D ca && b is CircleCollider2D cb)
			{
				float r = ca.radius * ca.Scale + cb.radius * cb.Scale;
				return Vector2.Distance(a.WorldCenter, b.WorldCenter) <= r;
			}
			if (a is BoxCollider2D ba && b is BoxCollider2D bb)
			{
				Vector2 d = a.WorldCenter - b.WorldCenter, ha = ba.HalfSize, hb = bb.HalfSize;
				return Math.Abs(d.x) <= ha.x + hb.x && Math.Abs(d.y) <= ha.y + hb.y;
			}
			CircleCollider2D circle = a as CircleCollider2D ?? b as CircleCollider2D;
			BoxCollider2D box = a as BoxCollider2D ?? b as BoxCollider2D;
			if (circle == null || box == null)
			{
				return false;
			}
			Vector2 c = circle.WorldCenter, bc = box.WorldCenter, h = box.HalfSize;
			Vector2 nearest = new Vector2(Mathf.Clamp(c.x, bc.x - h.x, bc.x + h.x), Mathf.Clamp(c.y, bc.y - h.y, bc.y + h.y));
			return Vector2.Distance(c, nearest) <= circle.radius * circle.Scale;
		}
	}
}
