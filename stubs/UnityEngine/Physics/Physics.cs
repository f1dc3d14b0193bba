// Stand-in for UnityEngine.Physics (the engine is not here): ray, sphere-cast and overlap queries against the colliders' shapes
// filtered by layer mask (triggers are hit too, as in Unity by default); the fixed step moves rigidbodies by velocity and gravity,
// stops the non-kinematic ones against the static colliders in their way (no general solver), and sends OnTriggerEnter/Stay/Exit and
// OnCollisionEnter/Exit for the pairs that start, keep or stop overlapping. Only the layers that the layer collision setting lets meet touch.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Physics {
		// What Unity's queries use when the caller gives no mask: all layers but "Ignore Raycast".
		const int DefaultRaycastLayers = ~(1 << 2);
		const int AllLayers = ~0;

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		class Contact {
			public Collider a, b;
			public bool trigger;
			public Collision forA, forB;
			public bool seen;
		}

		// The project's layer collision setting: for each layer, the layers its colliders do not meet.
		static int[] ignoredLayers = new int[32];
		// How far boxes may sink into each other and still count as only touching.
		const float Touch = 1e-3f;

		static List<Contact> contacts = new List<Contact>();
		static Dictionary<long, Contact> contactIndex = new Dictionary<long, Contact>();

		// ---- Queries ----

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) {
			RaycastHit hit;
			return Raycast(origin, direction, out hit, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			return Nearest(Cast(origin, direction, 0f, maxDistance, layerMask, false), out hitInfo);
		}

		public static bool Raycast(Ray ray, float maxDistance, int layerMask) {
			return Raycast(ray.origin, ray.direction, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) {
			// Sorted nearest first here; Unity returns these hits in no set order.
			return Cast(origin, direction, 0f, maxDistance, layerMask, false).ToArray();
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) {
			return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) {
			return RaycastAll(ray.origin, ray.direction, maxDistance, DefaultRaycastLayers);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			return Nearest(Cast(origin, direction, radius, maxDistance, layerMask, false), out hitInfo);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		// Colliders that the sphere already touches at the start come first, at distance 0, with a zero point and the normal against the sweep.
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) {
			return Cast(origin, direction, radius, maxDistance, layerMask, true).ToArray();
		}

		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask) {
			return SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius) {
			return OverlapSphere(position, radius, AllLayers);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) {
			var found = new List<Collider>();
			foreach (Collider c in Candidates(layerMask)) {
				if (c.Shape().OverlapsSphere(position, radius)) found.Add(c);
			}
			return found.ToArray();
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask) {
			foreach (Collider c in Candidates(layerMask)) {
				if (c.Shape().OverlapsSphere(position, radius)) return true;
			}
			return false;
		}

		static IEnumerable<Collider> Candidates(int layerMask) {
			foreach (Collider c in Collider.all) {
				if (((1 << c.gameObject.layer) & layerMask) != 0 && c.Live) yield return c;
			}
		}

		// Every collider that a sphere of this radius (0: a ray) meets along the way, nearest first.
		static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, bool withStartOverlaps) {
			var hits = new List<RaycastHit>();
			if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f) return hits;
			direction = direction.normalized;
			foreach (Collider c in Candidates(layerMask)) {
				Shape shape = c.Shape();
				if (shape.OverlapsSphere(origin, radius)) {
					if (withStartOverlaps) hits.Add(new RaycastHit(Vector3.zero, -direction, 0f, c));
					continue;
				}
				float distance;
				Vector3 point, normal;
				if (shape.Cast(origin, direction, radius, maxDistance, out distance, out point, out normal)) {
					hits.Add(new RaycastHit(point, normal, distance, c));
				}
			}
			// Stable: equal distances keep the colliders' order.
			var order = new List<KeyValuePair<int, RaycastHit>>();
			for (int i = 0; i < hits.Count; i++) order.Add(new KeyValuePair<int, RaycastHit>(i, hits[i]));
			order.Sort((x, y) => x.Value.distance != y.Value.distance ? x.Value.distance.CompareTo(y.Value.distance) : x.Key.CompareTo(y.Key));
			return order.ConvertAll(kv => kv.Value);
		}

		static bool Nearest(List<RaycastHit> hits, out RaycastHit hit) {
			hit = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		// ---- The layer collision setting ----

		public static void IgnoreLayerCollision(int layer1, int layer2) {
			// Only ever adds to the setting: unlike Unity's optional third argument, nothing here
			// lets a pair of layers meet again.
			ignoredLayers[layer1] |= 1 << layer2;
			ignoredLayers[layer2] |= 1 << layer1;
		}

		static bool LayersMeet(Collider a, Collider b) {
			return (ignoredLayers[a.gameObject.layer] & (1 << b.gameObject.layer)) == 0;
		}

		// ---- The fixed step ----

		// Called by Host after FixedUpdate: moves the rigidbodies, then finds the touching pairs and sends their messages.
		internal static void Simulate(float dt) {
			Collider.all.RemoveAll(c => c.isDestroyed);
			Rigidbody.all.RemoveAll(b => b.isDestroyed);
			foreach (Rigidbody body in Rigidbody.all.ToArray()) {
				if (body.Live) body.Integrate(dt, gravity);
			}

			var colliders = new List<Collider>();
			var bodies = new List<Rigidbody>();
			var moving = new List<int>();
			foreach (Collider c in Collider.all) {
				if (!c.Live) continue;
				Rigidbody body = c.attachedRigidbody;
				if (body != null) moving.Add(colliders.Count);
				colliders.Add(c);
				bodies.Add(body);
			}
			var shapes = new Shape[colliders.Count];
			for (int i = 0; i < colliders.Count; i++) shapes[i] = colliders[i].Shape();

			foreach (Contact contact in contacts) contact.seen = false;
			var events = new List<KeyValuePair<Contact, string>>();
			foreach (int i in moving) {
				for (int j = 0; j < colliders.Count; j++) {
					if (j == i || (bodies[j] != null && j < i)) continue;
					if (!shapes[i].BoundsIntersect(shapes[j])) continue;
					int ia = Math.Min(i, j), ib = Math.Max(i, j);
					Collider a = colliders[ia], b = colliders[ib];
					Rigidbody bodyA = bodies[ia], bodyB = bodies[ib];
					if (bodyA == bodyB || !LayersMeet(a, b)) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && !Pushes(bodyA) && !Pushes(bodyB)) continue;
					if (!shapes[ia].Overlaps(shapes[ib])) continue;
					long key = ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID();
					Contact contact;
					if (contactIndex.TryGetValue(key, out contact) && contact.trigger == trigger) {
						contact.seen = true;
						// Unity also sends OnCollisionStay every step; here only trigger pairs get
						// a Stay message.
						if (trigger) events.Add(new KeyValuePair<Contact, string>(contact, "Stay"));
						continue;
					}
					if (contact != null) Forget(contact, key);
					contact = new Contact { a = a, b = b, trigger = trigger, seen = true };
					if (!trigger) MakeCollisions(contact, shapes[ia], shapes[ib], bodyA, bodyB);
					contacts.Add(contact);
					contactIndex[key] = contact;
					events.Add(new KeyValuePair<Contact, string>(contact, "Enter"));
				}
			}
			foreach (Contact contact in contacts.ToArray()) {
				if (contact.seen) continue;
				Forget(contact, ((long)contact.a.GetInstanceID() << 32) | (uint)contact.b.GetInstanceID());
				// A collider that was destroyed, disabled or deactivated leaves without a message, as in Unity.
				if (!(contact.a.Live && contact.b.Live)) continue;
				// As in Unity, the Exit message carries a Collision of its own, not the one that Enter had.
				if (!contact.trigger) MakeCollisions(contact, contact.a.Shape(), contact.b.Shape(), contact.a.attachedRigidbody, contact.b.attachedRigidbody);
				events.Add(new KeyValuePair<Contact, string>(contact, "Exit"));
			}
			foreach (var e in events) Dispatch(e.Key, e.Value);
		}

		// Moves a body by its velocity for one step, axis by axis (up and down first), as far as the solid static colliders (without a rigidbody)
		// in its way let its own solid colliders go, where their layers meet: its velocity into them stops. Returns its velocity.
		internal static Vector3 Move(Rigidbody body, Vector3 velocity, float dt) {
			var own = new List<Collider>();
			foreach (Collider c in body.GetComponentsInChildren<Collider>()) {
				if (!c.isTrigger && c.Live && c.attachedRigidbody == body) own.Add(c);
			}
			Vector3[] axes = { Vector3.up, Vector3.right, Vector3.forward };
			for (int i = 0; i < axes.Length; i++) {
				float step = Vector3.Dot(velocity, axes[i]) * dt, allowed = step, way = step > 0 ? 1f : -1f;
				if (step == 0f) continue;
				foreach (Collider c in own) {
					// Bodies stop against the colliders' bounds here, not against their exact
					// shapes as in Unity.
					Bounds a = c.bounds;
					foreach (Collider s in Collider.all) {
						if (s.isTrigger || !s.Live || s.attachedRigidbody != null || !LayersMeet(c, s) || !Across(a, s.bounds, axes, i)) continue;
						// The collider's side that faces the body, unless the body's center is past it: the body stops half the touching depth
						// beyond it (so that it keeps touching), or goes back there when it has sunk further in (as a turning box does).
						float side = Vector3.Dot(way > 0 ? s.bounds.min : s.bounds.max, axes[i]);
						if ((side - Vector3.Dot(a.center, axes[i])) * way < 0) continue;
						float stop = side - Vector3.Dot(way > 0 ? a.max : a.min, axes[i]) + way * Touch / 2;
						if ((stop - allowed) * way < 0) allowed = stop;
					}
				}
				body.transform.position += axes[i] * allowed;
				if (allowed != step) velocity -= axes[i] * Vector3.Dot(velocity, axes[i]);
			}
			return velocity;
		}

		// True when the boxes overlap on every axis but the given one.
		static bool Across(Bounds a, Bounds b, Vector3[] axes, int axis) {
			for (int j = 0; j < axes.Length; j++) {
				if (j == axis) continue;
				if (Vector3.Dot(a.min - b.max, axes[j]) > -Touch || Vector3.Dot(b.min - a.max, axes[j]) > -Touch) return false;
			}
			return true;
		}

		static bool Pushes(Rigidbody body) {
			return body != null && !body.isKinematic;
		}

		static void Forget(Contact contact, long key) {
			contacts.Remove(contact);
			contactIndex.Remove(key);
		}

		static void MakeCollisions(Contact contact, Shape sa, Shape sb, Rigidbody bodyA, Rigidbody bodyB) {
			Vector3 lo = new Vector3(Math.Max(sa.min.x, sb.min.x), Math.Max(sa.min.y, sb.min.y), Math.Max(sa.min.z, sb.min.z));
			Vector3 hi = new Vector3(Math.Min(sa.max.x, sb.max.x), Math.Min(sa.max.y, sb.max.y), Math.Min(sa.max.z, sb.max.z));
			Vector3 point = (lo + hi) * 0.5f;
			Vector3 va = bodyA != null ? bodyA.GetPointVelocity(point) + bodyA.stopped : Vector3.zero;
			Vector3 vb = bodyB != null ? bodyB.GetPointVelocity(point) + bodyB.stopped : Vector3.zero;
			// A single contact at the middle of where the two bounding boxes overlap; Unity
			// reports the actual contact points.
			contact.forA = new Collision(contact.b, va - vb, new[] { new ContactPoint(point, contact.a) });
			contact.forB = new Collision(contact.a, vb - va, new[] { new ContactPoint(point, contact.b) });
		}

		static void Dispatch(Contact contact, string phase) {
			if (contact.trigger) {
				if (phase == "Stay" && !(contact.a.Live && contact.b.Live)) return;
				Send(contact.a, "OnTrigger" + phase, contact.b);
				Send(contact.b, "OnTrigger" + phase, contact.a);
			} else {
				Send(contact.a, "OnCollision" + phase, contact.forA);
				Send(contact.b, "OnCollision" + phase, contact.forB);
			}
		}

		// To the collider's object and, when the rigidbody it belongs to is on another object, to that one too.
		static void Send(Collider receiver, string message, object argument) {
			if (receiver.isDestroyed) return;
			GameObject go = receiver.gameObject;
			Messages.Send(go, message, argument);
			Rigidbody body = receiver.attachedRigidbody;
			if (body != null && body.gameObject != go) Messages.Send(body.gameObject, message, argument);
		}
	}
}
