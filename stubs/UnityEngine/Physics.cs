// Stand-in of the Unity engine: plain rigid-body physics with no contact response.
// Bodies integrate force, torque about z and drag each fixed step; colliders are boxes and spheres seen as
// their outlines in the XY plane (boxes turn with their transforms, spheres are circles). Overlaps send the
// collision and trigger messages; the project's gravity is taken as zero (top-down game).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum RigidbodyInterpolation { None = 0, Interpolate = 1 }

	public enum CollisionDetectionMode { Discrete = 0 }

	[Flags]
	public enum RigidbodyConstraints { None = 0, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32 }

	public class Rigidbody : Component {
		public float mass = 1, drag, angularDrag = 0.05f;
		/// <summary>Velocity of the centre of mass; angular velocity in radians per second (world axes).</summary>
		public Vector3 velocity, angularVelocity;
		public bool useGravity = true, isKinematic, freezeRotation;
		public RigidbodyInterpolation interpolation;
		public CollisionDetectionMode collisionDetectionMode;
		public RigidbodyConstraints constraints;

		Vector3 _force;
		float _torque;

		/// <summary>Local centre of mass: the area-weighted centre of the attached solid colliders.</summary>
		public Vector3 centerOfMass => MassShape(out _);

		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

		/// <summary>Inertia about the centre of mass, the mass spread over the colliders as flat plates in the
		/// body's XY plane (so z = x + y). A body without solid colliders gets (1, 1, 1).</summary>
		public Vector3 inertiaTensor { get { MassShape(out var inertia); return inertia; } }

		public void AddForceAtPosition(Vector3 force, Vector3 position) {
			Vector3 r = position - worldCenterOfMass;
			_force += force;
			_torque += r.x * force.y - r.y * force.x;
		}

		public Vector3 GetPointVelocity(Vector3 worldPoint) {
			Vector3 r = worldPoint - worldCenterOfMass, w = angularVelocity;
			return velocity + new Vector3(w.y * r.z - w.z * r.y, w.z * r.x - w.x * r.z, w.x * r.y - w.y * r.x);
		}

		public void MovePosition(Vector3 position) { transform.position = position; }

		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

		/// <summary>Local centre of mass and inertia, the mass shared by the solid colliders by their area.</summary>
		Vector3 MassShape(out Vector3 inertia) {
			var parts = new List<(Vector2 c, float area, float jx, float jy)>();
			float total = 0;
			foreach (Collider col in GetComponentsInChildren<Collider>()) {
				if (col.isTrigger || col.attachedRigidbody != this) continue;
				Physics.Shape s = col.Shape();
				Vector2 c = transform.InverseTransformPoint(s.C);
				if (s.P != null) {
					Vector2 p0 = transform.InverseTransformPoint(s.P[0]);
					Vector2 u = (Vector2)transform.InverseTransformPoint(s.P[1]) - p0, v = (Vector2)transform.InverseTransformPoint(s.P[3]) - p0;
					parts.Add((c, Math.Abs(Physics.Cross(u, v)), (u.y * u.y + v.y * v.y) / 12, (u.x * u.x + v.x * v.x) / 12));
				} else {
					float scale = Math.Abs(transform.lossyScale.x), r = scale > 0 ? s.R / scale : s.R;
					parts.Add((c, MathF.PI * r * r, r * r / 4, r * r / 4));
				}
				total += parts[parts.Count - 1].area;
			}
			if (total <= 0) {
				inertia = new Vector3(1, 1, 1);
				return Vector3.zero;
			}
			Vector2 com = Vector2.zero;
			foreach (var p in parts) com += p.c * (p.area / total);
			float ix = 0, iy = 0;
			foreach (var p in parts) {
				float m = mass * p.area / total;
				ix += m * (p.jx + (p.c.y - com.y) * (p.c.y - com.y));
				iy += m * (p.jy + (p.c.x - com.x) * (p.c.x - com.x));
			}
			inertia = new Vector3(ix, iy, ix + iy);
			return com;
		}

		internal void Step(float dt) {
			if (!isKinematic) {
				Vector3 com = MassShape(out var inertia);
				if (mass > 0) velocity += _force * (dt / mass);
				if (inertia.z > 0) angularVelocity.z += _torque * dt / inertia.z;
				velocity *= 1 / (1 + drag * dt);
				angularVelocity *= 1 / (1 + angularDrag * dt);
				if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0;
				if (freezeRotation) angularVelocity = Vector3.zero;
				if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) angularVelocity.x = 0;
				if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) angularVelocity.y = 0;
				// Turn about the centre of mass, then move the centre of mass by the velocity.
				Vector3 target = transform.TransformPoint(com) + velocity * dt;
				float w = angularVelocity.magnitude;
				if (w > 0) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
				transform.position += target - transform.TransformPoint(com);
			}
			_force = Vector3.zero;
			_torque = 0;
		}
	}

	public abstract class Collider : Component {
		public bool isTrigger;
		internal readonly int Id = ++Physics.LastColliderId;

		/// <summary>The nearest Rigidbody on this GameObject or above it.</summary>
		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody r = t.GetComponent<Rigidbody>();
					if (r != null) return r;
				}
				return null;
			}
		}

		internal abstract Physics.Shape Shape();
	}

	public class BoxCollider : Collider {
		public Vector3 center, size = new Vector3(1, 1, 1);

		internal override Physics.Shape Shape() {
			var s = new Physics.Shape { C = transform.TransformPoint(center), P = new Vector2[4] };
			for (int i = 0; i < 4; i++) {
				var corner = new Vector3(size.x * (i == 1 || i == 2 ? 0.5f : -0.5f), size.y * (i < 2 ? -0.5f : 0.5f), 0);
				s.P[i] = transform.TransformPoint(center + corner);
				s.R = Math.Max(s.R, (s.P[i] - s.C).magnitude);
			}
			return s;
		}
	}

	public class SphereCollider : Collider {
		public float radius = 0.5f;

		internal override Physics.Shape Shape() {
			Vector3 ls = transform.lossyScale;
			float scale = Math.Max(Math.Abs(ls.x), Math.Max(Math.Abs(ls.y), Math.Abs(ls.z)));
			return new Physics.Shape { C = transform.position, R = radius * scale };
		}
	}

	public struct ContactPoint {
		public Vector3 point { get; internal set; }
		public Collider thisCollider { get; internal set; }
	}

	/// <summary>A contact seen from one side: the members name the other side. One contact per collider pair.</summary>
	public class Collision {
		internal Collider other;
		public Rigidbody rigidbody { get; internal set; }
		public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : other.gameObject; } }
		public ContactPoint[] contacts { get; internal set; }
		/// <summary>Unity 4 member: the impact speeds summed over the contacts (this side's velocity minus the
		/// other's at the contact point). Only on entering: bodies here pass through each other, where Unity's
		/// contact response would have stopped the approach, so a contact that stays would otherwise hit again
		/// every step.</summary>
		public Vector3 impactForceSum { get; internal set; }
	}

	public struct RaycastHit {
		public float distance { get; internal set; }
		public Vector3 point { get; internal set; }
		public Collider collider { get; internal set; }
	}

	public static class Physics {
		internal static int LastColliderId;
		static HashSet<long> _touching = new HashSet<long>();

		/// <summary>A collider's outline in the XY plane: a convex quad P (null for a circle), centre C, and
		/// R the circle's radius or the quad's bounding radius.</summary>
		internal sealed class Shape {
			public Vector2[] P;
			public Vector2 C;
			public float R;

			float Winding { get { return Cross(P[1] - P[0], P[3] - P[0]) >= 0 ? 1 : -1; } }

			public bool Contains(Vector2 q) {
				if (P == null) return (q - C).sqrMagnitude <= R * R;
				float w = Winding;
				for (int i = 0; i < 4; i++)
					if (w * Cross(P[(i + 1) % 4] - P[i], q - P[i]) < 0) return false;
				return true;
			}

			public Vector2 Closest(Vector2 q) {
				if (Contains(q)) return q;
				if (P == null) return C + (q - C).normalized * R;
				Vector2 best = P[0];
				for (int i = 0; i < 4; i++) {
					Vector2 a = P[i], e = P[(i + 1) % 4] - a;
					float t = Math.Clamp(Dot(q - a, e) / Math.Max(Dot(e, e), 1e-12f), 0, 1);
					if ((a + e * t - q).sqrMagnitude < (best - q).sqrMagnitude) best = a + e * t;
				}
				return best;
			}

			/// <summary>Entry distance of the ray o + d*t (t >= 0); a ray starting inside does not hit, as in Unity.</summary>
			public bool Ray(Vector2 o, Vector2 d, out float t) {
				t = 0;
				if (Contains(o)) return false;
				if (P == null) {
					Vector2 m = o - C;
					float b = Dot(m, d), dd = Dot(d, d), disc = b * b - dd * (Dot(m, m) - R * R);
					if (disc < 0 || b > 0) return false;
					t = (-b - MathF.Sqrt(disc)) / dd;
					return true;
				}
				float w = Winding, tOut = float.PositiveInfinity;
				bool entered = false;
				for (int i = 0; i < 4; i++) {
					Vector2 e = P[(i + 1) % 4] - P[i], edgeNormal = new Vector2(e.y, -e.x) * w;
					float num = Dot(edgeNormal, P[i] - o), den = Dot(edgeNormal, d);
					if (den == 0) {
						if (num < 0) return false;
					} else if (den < 0) {
						if (num / den >= t) { t = num / den; entered = true; }
					} else tOut = Math.Min(tOut, num / den);
				}
				return entered && t <= tOut;
			}
		}

		internal static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }

		internal static float Dot(Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }

		/// <summary>Whether two outlines overlap, with a point inside both.</summary>
		static bool Contact(Shape a, Shape b, out Vector2 point) {
			point = Vector2.zero;
			if ((a.C - b.C).magnitude > a.R + b.R) return false;
			if (a.P == null && b.P == null) {
				Vector2 d = b.C - a.C;
				float dist = d.magnitude, lo = Math.Max(-a.R, dist - b.R), hi = Math.Min(a.R, dist + b.R);
				point = a.C + (dist > 0 ? d / dist : new Vector2(1, 0)) * ((lo + hi) / 2);
				return true;
			}
			if (a.P == null || b.P == null) {
				Shape circle = a.P == null ? a : b, box = a.P == null ? b : a;
				point = box.Closest(circle.C);
				return (point - circle.C).sqrMagnitude <= circle.R * circle.R;
			}
			// Corners inside the other quad and edge crossings span the overlap; their mean lies inside it.
			var pts = new List<Vector2>();
			for (int i = 0; i < 4; i++) {
				if (b.Contains(a.P[i])) pts.Add(a.P[i]);
				if (a.Contains(b.P[i])) pts.Add(b.P[i]);
				Vector2 p = a.P[i], r = a.P[(i + 1) % 4] - p;
				for (int j = 0; j < 4; j++) {
					Vector2 q = b.P[j], s = b.P[(j + 1) % 4] - q;
					float den = Cross(r, s);
					if (den == 0) continue;
					float t = Cross(q - p, s) / den, u = Cross(q - p, r) / den;
					if (t >= 0 && t <= 1 && u >= 0 && u <= 1) pts.Add(p + r * t);
				}
			}
			if (pts.Count == 0) return false;
			foreach (Vector2 p in pts) point += p / pts.Count;
			return true;
		}

		static IEnumerable<Collider> InMask(int layerMask) {
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if ((layerMask & (1 << c.gameObject.layer)) != 0) yield return c;
		}

		/// <summary>Against the colliders' outlines in the XY plane; distance is measured along the 3D ray.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			hitInfo = new RaycastHit();
			float length = direction.magnitude;
			if (length == 0) return false;
			Vector3 dir = direction / length;
			Vector2 d = dir;
			if (d.x == 0 && d.y == 0) return false;
			bool found = false;
			foreach (Collider c in InMask(layerMask)) {
				float t;
				if (!c.Shape().Ray(origin, d, out t) || t > maxDistance || (found && t >= hitInfo.distance)) continue;
				hitInfo = new RaycastHit { distance = t, point = origin + dir * t, collider = c };
				found = true;
			}
			return found;
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask) {
			return Raycast(start, end - start, out _, (end - start).magnitude, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) {
			var probe = new Shape { C = position, R = radius };
			var found = new List<Collider>();
			foreach (Collider c in InMask(layerMask))
				if (Contact(probe, c.Shape(), out _)) found.Add(c);
			return found.ToArray();
		}

		/// <summary>One physics step (after FixedUpdate): move the bodies, then report overlaps.</summary>
		internal static void Simulate(float dt) {
			foreach (Rigidbody r in Object.FindObjectsOfType<Rigidbody>()) r.Step(dt);
			Collider[] all = Object.FindObjectsOfType<Collider>();
			var shapes = new Shape[all.Length];
			var bodies = new Rigidbody[all.Length];
			for (int i = 0; i < all.Length; i++) {
				shapes[i] = all[i].Shape();
				bodies[i] = all[i].attachedRigidbody;
			}
			var touching = new HashSet<long>();
			var events = new List<(int a, int b, Vector2 p, bool enter)>();
			for (int i = 0; i < all.Length; i++) {
				for (int j = i + 1; j < all.Length; j++) {
					// Colliders of one body, or of no body at all, never meet; solid pairs need a moving body.
					if (bodies[i] == bodies[j]) continue;
					bool trigger = all[i].isTrigger || all[j].isTrigger;
					if (!trigger && !Moves(bodies[i]) && !Moves(bodies[j])) continue;
					Vector2 p;
					if (!Contact(shapes[i], shapes[j], out p)) continue;
					long key = (long)Math.Min(all[i].Id, all[j].Id) << 32 | (uint)Math.Max(all[i].Id, all[j].Id);
					touching.Add(key);
					events.Add((i, j, p, !_touching.Contains(key)));
				}
			}
			_touching = touching;
			foreach (var e in events) {
				Send(all[e.a], bodies[e.a], all[e.b], bodies[e.b], e.p, e.enter);
				Send(all[e.b], bodies[e.b], all[e.a], bodies[e.a], e.p, e.enter);
			}
		}

		static bool Moves(Rigidbody r) { return r != null && !r.isKinematic; }

		static Vector3 PointVelocity(Rigidbody r, Vector3 p) { return r != null ? r.GetPointVelocity(p) : Vector3.zero; }

		static void Send(Collider self, Rigidbody selfBody, Collider other, Rigidbody otherBody, Vector2 p, bool enter) {
			if (self == null || other == null) return;
			if (self.isTrigger || other.isTrigger) {
				string message = enter ? "OnTriggerEnter" : "OnTriggerStay";
				self.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
				if (selfBody != null && selfBody.gameObject != self.gameObject)
					selfBody.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
				return;
			}
			var point = new Vector3(p.x, p.y, self.transform.position.z);
			var collision = new Collision {
				rigidbody = otherBody, other = other,
				impactForceSum = enter ? PointVelocity(selfBody, point) - PointVelocity(otherBody, point) : Vector3.zero,
				contacts = new[] { new ContactPoint { point = point, thisCollider = self } }
			};
			GameObject target = selfBody != null ? selfBody.gameObject : self.gameObject;
			target.SendMessage(enter ? "OnCollisionEnter" : "OnCollisionStay", collision, SendMessageOptions.DontRequireReceiver);
		}

		internal static void ResetState() {
			_touching.Clear();
			LastColliderId = 0;
		}
	}
}
