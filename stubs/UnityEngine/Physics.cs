// Plain stand-in for the Unity engine (see README): colliders, rigid bodies and physics queries, written from the calls in src/.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// A collider's shape in world space: a sphere (axes null) or an oriented box.
	internal struct Shape
	{
		public Vector3 c;
		public float r;
		public Vector3[] axes;
		public float[] h;

		public static Shape Sphere(Vector3 c, float r)
		{
			return new Shape { c = c, r = r };
		}

		public static Shape Box(Transform t, Vector3 center, Vector3 size)
		{
			Quaternion q = t.rotation;
			Vector3 s = t.lossyScale;
			return new Shape
			{
				c = t.TransformPoint(center),
				axes = new[] { q * Vector3.right, q * Vector3.up, q * Vector3.forward },
				h = new[] { Mathf.Abs(size.x * s.x) / 2f, Mathf.Abs(size.y * s.y) / 2f, Mathf.Abs(size.z * s.z) / 2f }
			};
		}

		// Half the length of the shape's shadow on the unit axis l.
		public float Extent(Vector3 l)
		{
			if (axes == null)
				return r;
			return h[0] * Mathf.Abs(Vector3.Dot(axes[0], l)) + h[1] * Mathf.Abs(Vector3.Dot(axes[1], l)) + h[2] * Mathf.Abs(Vector3.Dot(axes[2], l));
		}

		public Vector3 Closest(Vector3 p)
		{
			Vector3 d = p - c;
			if (axes == null)
				return d.magnitude <= r ? p : c + d.normalized * r;
			Vector3 q = c;
			for (int i = 0; i < 3; i++)
				q += axes[i] * Mathf.Clamp(Vector3.Dot(d, axes[i]), -h[i], h[i]);
			return q;
		}

		// How deep this shape overlaps o (negative when apart), and the normal that pushes it out of o.
		public float Contact(Shape o, out Vector3 n)
		{
			n = Vector3.up;
			if (axes == null && o.axes == null)
			{
				Vector3 d = c - o.c;
				if (d.magnitude > 1e-6f)
					n = d.normalized;
				return r + o.r - d.magnitude;
			}
			if (axes == null)
			{
				Vector3 d = c - o.Closest(c);
				if (d.magnitude > 1e-6f)
				{
					n = d.normalized;
					return r - d.magnitude;
				}
				float least = float.PositiveInfinity;
				for (int i = 0; i < 3; i++)
				{
					float l = Vector3.Dot(c - o.c, o.axes[i]);
					if (o.h[i] - Mathf.Abs(l) < least)
					{
						least = o.h[i] - Mathf.Abs(l);
						n = l < 0f ? -o.axes[i] : o.axes[i];
					}
				}
				return least + r;
			}
			if (o.axes == null)
			{
				float depth = o.Contact(this, out n);
				n = -n;
				return depth;
			}
			float min = float.PositiveInfinity;
			for (int i = 0; i < 15; i++)
			{
				Vector3 l = i < 3 ? axes[i] : i < 6 ? o.axes[i - 3] : Vector3.Cross(axes[(i - 6) / 3], o.axes[(i - 6) % 3]);
				if (l.magnitude < 1e-4f)
					continue;
				l = l.normalized;
				float dist = Vector3.Dot(c - o.c, l);
				float overlap = Extent(l) + o.Extent(l) - Mathf.Abs(dist);
				if (overlap < min)
				{
					min = overlap;
					n = dist < 0f ? -l : l;
				}
			}
			return min;
		}

		// Where a point leaving o along the unit direction d enters the shape grown by g; false when it
		// misses, starts inside or gets no further than max.
		public bool Ray(Vector3 o, Vector3 d, float g, float max, out float t, out Vector3 n)
		{
			n = Vector3.zero;
			if (axes == null)
			{
				Vector3 m = o - c;
				float grown = r + g, b = Vector3.Dot(m, d), k = m.sqrMagnitude - grown * grown;
				t = -b - Mathf.Sqrt(Mathf.Max(b * b - k, 0f));
				n = (m + d * t) / grown;
				return k > 0f && b < 0f && b * b >= k && t <= max;
			}
			float exit = float.PositiveInfinity;
			t = float.NegativeInfinity;
			for (int i = 0; i < 3; i++)
			{
				float lo = Vector3.Dot(o - c, axes[i]), ld = Vector3.Dot(d, axes[i]), half = h[i] + g;
				if (Mathf.Abs(ld) < 1e-8f)
				{
					if (Mathf.Abs(lo) > half)
						return false;
					continue;
				}
				float t1 = (-half - lo) / ld, t2 = (half - lo) / ld;
				if (Mathf.Min(t1, t2) > t)
				{
					t = Mathf.Min(t1, t2);
					n = ld > 0f ? -axes[i] : axes[i];
				}
				exit = Mathf.Min(exit, Mathf.Max(t1, t2));
			}
			return t >= 0f && t <= exit && t <= max;
		}
	}

	public abstract class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		internal abstract Shape[] Shapes();

		// The nearest point of the boxes around its shapes (together they make a capsule's bounds).
		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Vector3 p = position;
			float best = float.PositiveInfinity;
			foreach (Shape s in Shapes())
			{
				Vector3 e = new Vector3(s.Extent(Vector3.right), s.Extent(Vector3.up), s.Extent(Vector3.forward));
				Vector3 q = new Vector3(Mathf.Clamp(position.x, s.c.x - e.x, s.c.x + e.x), Mathf.Clamp(position.y, s.c.y - e.y, s.c.y + e.y), Mathf.Clamp(position.z, s.c.z - e.z, s.c.z + e.z));
				if ((q - position).magnitude < best)
				{
					best = (q - position).magnitude;
					p = q;
				}
			}
			return p;
		}

		internal float MaxScale()
		{
			Vector3 s = transform.lossyScale;
			return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override Shape[] Shapes()
		{
			return new[] { Shape.Sphere(transform.TransformPoint(center), radius * MaxScale()) };
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override Shape[] Shapes()
		{
			return new[] { Shape.Box(transform, center, size) };
		}
	}

	// The box around its MeshFilter's mesh, or no shape without one.
	public class MeshCollider : Collider
	{
		/// <summary>
		/// Unity's MeshCollider has its own sharedMesh and collides with that mesh's triangles.
		/// This one reads the sibling MeshFilter's mesh and collides only with that mesh's bounding
		/// box.
		/// </summary>
		internal override Shape[] Shapes()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			Vector3[] v = filter != null && filter.sharedMesh != null ? filter.sharedMesh.vertices : null;
			if (v == null || v.Length == 0)
				return new Shape[0];
			Vector3 lo = v[0], hi = v[0];
			foreach (Vector3 p in v)
			{
				lo = new Vector3(Mathf.Min(lo.x, p.x), Mathf.Min(lo.y, p.y), Mathf.Min(lo.z, p.z));
				hi = new Vector3(Mathf.Max(hi.x, p.x), Mathf.Max(hi.y, p.y), Mathf.Max(hi.z, p.z));
			}
			return new[] { Shape.Box(transform, (lo + hi) / 2f, hi - lo) };
		}
	}

	// An upright capsule about the object's position, made of spheres.
	public class CharacterController : Collider
	{
		public float radius = 0.5f;
		public float height = 2f;
		public float slopeLimit = 45f;
		public bool detectCollisions = true;

		internal override Shape[] Shapes()
		{
			float r = radius * MaxScale(), half = Mathf.Max(0f, height * Mathf.Abs(transform.lossyScale.y) / 2f - r);
			int count = r > 0f ? (int)Mathf.Ceil(2f * half / r) + 1 : 1;
			Shape[] spheres = new Shape[count];
			for (int i = 0; i < count; i++)
				spheres[i] = Shape.Sphere(transform.position + Vector3.up * (count == 1 ? 0f : half * (2f * i / (count - 1) - 1f)), r);
			return spheres;
		}

		// The gap it keeps to what it touches (the engine's skin width), so that a cast of its own
		// radius from its centre finds the ground under it.
		const float SKIN = 0.08f;

		// Swept as the engine does: in steps of at most half the radius, each pushed out of what it
		// touches, so that a fast move cannot pass through a thin collider.
		public void Move(Vector3 motion)
		{
			// Unity's Move returns CollisionFlags; this one returns nothing, and the skin width is
			// fixed rather than settable.
			float step = radius * MaxScale() * 0.5f;
			int count = step > 0f ? Math.Max(1, (int)Math.Ceiling(motion.magnitude / step)) : 1;
			List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
			for (int k = 0; k < count; k++)
			{
				transform.position += motion / count;
				Shape[] mine = Shapes();
				foreach (Collider other in Physics.Live())
					if (Physics.Blocks(this, other, true))
						foreach (Shape s in other.Shapes())
							for (int i = 0; i < mine.Length; i++)
							{
								Vector3 n;
								float depth = mine[i].Contact(s, out n) + SKIN;
								if (depth <= 0f)
									continue;
								// Ground it may walk on (no steeper than slopeLimit) holds it up: it is lifted out
								// rather than pushed down the slope.
								Vector3 push = n.y >= Mathf.Cos(slopeLimit * Mathf.Deg2Rad) ? Vector3.up * (depth / n.y) : n * depth;
								transform.position += push;
								for (int j = 0; j < mine.Length; j++)
									mine[j].c += push;
								if (!hits.Exists(h => h.collider == other))
									hits.Add(new ControllerColliderHit { collider = other, normal = n });
							}
			}
			foreach (ControllerColliderHit hit in hits)
				FrameDriver.Send(gameObject, "OnControllerColliderHit", hit);
		}
	}

	public class ControllerColliderHit
	{
		public Collider collider;
		public Vector3 normal;
	}

	public enum RigidbodyConstraints
	{
		FreezeRotation = 112,
		FreezeAll = 126
	}

	public enum CollisionDetectionMode
	{
		Continuous = 1
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public bool detectCollisions = true;
		public bool useConeFriction;
		public RigidbodyConstraints constraints;
		public CollisionDetectionMode collisionDetectionMode;

		public void Sleep()
		{
			velocity = Vector3.zero;
		}

		// v without the components along frozen position axes.
		internal Vector3 Free(Vector3 v)
		{
			int f = (int)constraints;
			return new Vector3((f & 2) != 0 ? 0f : v.x, (f & 4) != 0 ? 0f : v.y, (f & 8) != 0 ? 0f : v.z);
		}
	}

	public struct ContactPoint
	{
		public Vector3 point;
		public Vector3 normal;
	}

	public class Collision
	{
		public Collider collider;
		public Vector3 relativeVelocity;
		public Vector3 impactForceSum;
		public ContactPoint[] contacts;
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
	}

	public static class Physics
	{
		const int DefaultMask = ~(1 << 2);
		public static Vector3 gravity;
		static HashSet<(Collider, Collider)> _ignored = new HashSet<(Collider, Collider)>();
		static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();
		static HashSet<(Collider, Collider)> _inside = new HashSet<(Collider, Collider)>();

		static Physics()
		{
			Reset();
		}

		internal static void Reset()
		{
			gravity = new Vector3(0f, -9.81f, 0f);
			_ignored.Clear();
			_touching.Clear();
			_inside.Clear();
		}

		public static void IgnoreCollision(Collider a, Collider b)
		{
			_ignored.Add((a, b));
			_ignored.Add((b, a));
		}

		public static bool Linecast(Vector3 start, Vector3 end)
		{
			return Linecast(start, end, DefaultMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
		{
			RaycastHit hit;
			return Linecast(start, end, out hit, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
		{
			return Linecast(start, end, out hitInfo, DefaultMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
		{
			return SphereCast(start, 0f, end - start, out hitInfo, (end - start).magnitude, layerMask);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance)
		{
			return SphereCast(origin, radius, direction, out hitInfo, distance, DefaultMask);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			foreach (RaycastHit hit in SphereCastAll(origin, radius, direction, distance, layerMask))
				if (hitInfo.collider == null || hit.distance < hitInfo.distance)
					hitInfo = hit;
			return hitInfo.collider != null;
		}

		// Colliders the sphere overlaps where it starts are not hit.
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 d = direction.normalized;
			Shape start = Shape.Sphere(origin, radius);
			foreach (Collider c in Live(layerMask))
			{
				Shape[] shapes = c.Shapes();
				if (Array.Exists(shapes, s => start.Contact(s, out _) > 0f))
					continue;
				RaycastHit best = new RaycastHit { distance = float.PositiveInfinity };
				foreach (Shape s in shapes)
				{
					float t;
					Vector3 n;
					if (s.Ray(origin, d, radius, distance, out t, out n) && t < best.distance)
						best = new RaycastHit { point = s.Closest(origin + d * t), normal = n, distance = t, collider = c };
				}
				if (best.collider != null)
					hits.Add(best);
			}
			return hits.ToArray();
		}

		// With no mask the engine tests all layers (the casts skip Ignore Raycast).
		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			return OverlapSphere(position, radius, -1);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			Shape probe = Shape.Sphere(position, radius);
			return Live(layerMask).FindAll(c => Array.Exists(c.Shapes(), s => probe.Contact(s, out _) >= 0f)).ToArray();
		}

		// Enabled colliders of active objects on the mask's layers.
		internal static List<Collider> Live(int layerMask = -1)
		{
			return FrameDriver.All<Collider>().FindAll(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0);
		}

		// Whether other is a solid that stops self: not a trigger, not in self's hierarchy, not ignored,
		// and not an object with a rigid body unless withBodies.
		internal static bool Blocks(Collider self, Collider other, bool withBodies)
		{
			CharacterController cc = other as CharacterController;
			Rigidbody body = other.rigidbody;
			return !other.isTrigger && !Related(self, other) && !_ignored.Contains((self, other)) && (cc == null || cc.detectCollisions)
				&& (body == null || (withBodies && body.detectCollisions));
		}

		// Same object, or one below the other.
		static bool Related(Collider a, Collider b)
		{
			return Below(a.transform, b.transform) || Below(b.transform, a.transform);
		}

		static bool Below(Transform t, Transform top)
		{
			for (; t != null; t = t._parent)
				if (t == top)
					return true;
			return false;
		}

		static bool Touch(Collider a, Collider b)
		{
			foreach (Shape s in a.Shapes())
				foreach (Shape o in b.Shapes())
					if (s.Contact(o, out _) >= 0f)
						return true;
			return false;
		}

		// A trigger and a collider overlapping it get messages when either has a rigid body or is a
		// character controller.
		static bool Moves(Collider c)
		{
			Rigidbody body = c.rigidbody;
			return c is CharacterController || (body != null && body.detectCollisions);
		}

		internal static void Step(float dt)
		{
			HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
			foreach (Rigidbody body in FrameDriver.All<Rigidbody>())
			{
				if (!body || body.isKinematic || !body.gameObject.activeInHierarchy)
					continue;
				Transform t = body.transform;
				// Only position is simulated. There is no angular motion, friction or bounce, and
				// mass shows only in impactForceSum. angularDrag, useConeFriction and
				// collisionDetectionMode play no part here, whereas Unity's solver uses them.
				body.velocity = body.Free((body.velocity + (body.useGravity ? gravity * dt : Vector3.zero)) * Mathf.Clamp01(1f - body.drag * dt));
				t.position += body.velocity * dt;
				if (!body.detectCollisions)
					continue;
				List<(string, Collision)> sends = new List<(string, Collision)>();
				// Blocks is called with withBodies false, so colliders whose object has a rigid
				// body are skipped and two bodies pass through each other, where Unity would make
				// them collide.
				foreach (Collider mine in body.GetComponents<Collider>())
					if (mine.enabled && !mine.isTrigger)
						foreach (Collider other in Live())
							if (Blocks(mine, other, false))
								foreach (Shape s in other.Shapes())
									foreach (Shape a in mine.Shapes())
									{
										Vector3 n;
										float depth = a.Contact(s, out n);
										if (depth < -0.001f)
											continue;
										Vector3 v = body.velocity;
										float into = Mathf.Min(Vector3.Dot(v, n), 0f);
										t.position += body.Free(n * Mathf.Max(depth, 0f));
										body.velocity = body.Free(v - n * into);
										if (touching.Add((mine, other)))
											sends.Add((_touching.Contains((mine, other)) ? "OnCollisionStay" : "OnCollisionEnter", new Collision
											{
												collider = other,
												relativeVelocity = -v,
												impactForceSum = n * (-into * body.mass),
												contacts = new[] { new ContactPoint { point = s.Closest(a.c), normal = n } }
											}));
									}
				// Collision messages go only to the body's own object, and OnCollisionExit is
				// never sent. Unity also sends these messages to the object that was hit and sends
				// OnCollisionExit when contact ends.
				foreach ((string message, Collision c) in sends)
					FrameDriver.Send(body.gameObject, message, c);
			}
			_touching = touching;

			HashSet<(Collider, Collider)> inside = new HashSet<(Collider, Collider)>();
			List<Collider> live = Live();
			foreach (Collider a in live)
				if (a.isTrigger)
					foreach (Collider b in live)
						if (!Related(a, b) && (Moves(a) || Moves(b)) && !inside.Contains((b, a)) && Touch(a, b))
							inside.Add((a, b));
			foreach ((Collider a, Collider b) in _inside)
				if (!inside.Contains((a, b)) && live.Contains(a) && live.Contains(b))
				{
					FrameDriver.Send(a.gameObject, "OnTriggerExit", b);
					FrameDriver.Send(b.gameObject, "OnTriggerExit", a);
				}
			foreach ((Collider a, Collider b) in inside)
			{
				string message = _inside.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter";
				FrameDriver.Send(a.gameObject, message, b);
				FrameDriver.Send(b.gameObject, message, a);
			}
			_inside = inside;
		}
	}
}
