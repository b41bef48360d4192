// Stand-in for UnityEngine (the Unity engine): plain physics — colliders keep their values; a Rigidbody moves by its
// velocity and gravity each frame and comes to rest on top of a solid BoxCollider it falls onto (its friction slows
// the sliding); Physics2D.Raycast tests the BoxCollider2D boxes of the layers asked for; a trigger BoxCollider2D, or
// one on an object with a Rigidbody2D, that starts to overlap another sends OnTriggerEnter2D to both objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;

        // ForceMode.Force, as Unity's default: velocity changes by force / mass over one physics step
        public void AddForce(Vector3 force) { if (!isKinematic) velocity += force * (Time.fixedDeltaTime / mass); }
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z)); }
    }

    public class Rigidbody2D : Component
    {
        public bool isKinematic;
    }

    public static class Physics
    {
        internal static Vector3 gravity = new Vector3(0, -9.81f, 0);

        internal static IEnumerable<T> Active<T>() where T : Component
        {
            foreach (var go in Scene.objects.ToArray()) {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.GetComponents<T>()) yield return c;
            }
        }

        internal static void Step()
        {
            float dt = Time.deltaTime;
            if (dt <= 0) return;
            var boxes = new List<BoxCollider>();
            foreach (var b in Active<BoxCollider>()) if (b.enabled && !b.isTrigger) boxes.Add(b);
            foreach (var rb in Active<Rigidbody>()) {
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                var t = rb.transform;
                var from = t.position;
                var to = from + rb.velocity * dt;
                if (rb.velocity.y < 0) {
                    foreach (var b in boxes) {
                        if (b.transform.IsChildOf(t)) continue;
                        var s = Vector3.Scale(b.size, b.transform.lossyScale);
                        var c = b.transform.position + Vector3.Scale(b.center, b.transform.lossyScale);
                        float top = c.y + Math.Abs(s.y) / 2, half = Math.Abs(s.x) / 2;
                        if (from.y >= top - 1e-5f - 1e-4f * Math.Abs(s.y) && to.y < top && to.x >= c.x - half && to.x <= c.x + half) {
                            to.y = top;
                            // the box's friction (Unity's default material, 0.6) slows the sliding body
                            var h = new Vector3(rb.velocity.x, 0, rb.velocity.z);
                            rb.velocity = Vector3.MoveTowards(h, Vector3.zero, 0.6f * -gravity.y * dt);
                        }
                    }
                }
                t.position = to;
            }
            Physics2D.Step();
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
    }

    public static class Physics2D
    {
        static HashSet<(Collider2D, Collider2D)> sContacts = new HashSet<(Collider2D, Collider2D)>();

        // world box: centre from position and offset * lossyScale, half size from size * lossyScale
        static void Box(BoxCollider2D b, out Vector2 c, out Vector2 h)
        {
            var ls = b.transform.lossyScale;
            c = (Vector2)b.transform.position + new Vector2(b.offset.x * ls.x, b.offset.y * ls.y);
            h = new Vector2(Math.Abs(b.size.x * ls.x) / 2, Math.Abs(b.size.y * ls.y) / 2);
        }

        static bool Reports(Collider2D c) { return c.isTrigger || c.GetComponent<Rigidbody2D>() != null; }

        // OnTriggerEnter2D(the other collider) to both objects of each enabled pair whose boxes began to overlap
        internal static void Step()
        {
            var cols = new List<BoxCollider2D>();
            foreach (var b in Physics.Active<BoxCollider2D>()) if (b.enabled) cols.Add(b);
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++) {
                for (int j = i + 1; j < cols.Count; j++) {
                    BoxCollider2D a = cols[i], b = cols[j];
                    if (!Reports(a) && !Reports(b)) continue;
                    Vector2 ca, ha, cb, hb;
                    Box(a, out ca, out ha);
                    Box(b, out cb, out hb);
                    if (Math.Abs(ca.x - cb.x) >= ha.x + hb.x || Math.Abs(ca.y - cb.y) >= ha.y + hb.y) continue;
                    now.Add((a, b));
                    if (sContacts.Contains((a, b)) || sContacts.Contains((b, a))) continue;
                    a.gameObject.SendMessage("OnTriggerEnter2D", b, SendMessageOptions.DontRequireReceiver);
                    b.gameObject.SendMessage("OnTriggerEnter2D", a, SendMessageOptions.DontRequireReceiver);
                }
            }
            sContacts = now;
        }

        // the nearest BoxCollider2D (world box) on the masked layers
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = -5)
        {
            var hit = new RaycastHit2D();
            var d = direction.normalized;
            float best = distance;
            foreach (var go in Scene.objects.ToArray()) {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (var b in go.GetComponents<BoxCollider2D>()) {
                    if (!b.enabled) continue;
                    Vector2 c, h;
                    Box(b, out c, out h);
                    float t0 = 0, t1 = best;
                    if (!Slab(origin.x, d.x, c.x - h.x, c.x + h.x, ref t0, ref t1) || !Slab(origin.y, d.y, c.y - h.y, c.y + h.y, ref t0, ref t1)) continue;
                    if (hit.collider == null || t0 < best) {
                        best = t0;
                        hit = new RaycastHit2D { collider = b, distance = t0 };
                    }
                }
            }
            return hit;
        }
        static bool Slab(float o, float d, float min, float max, ref float t0, ref float t1)
        {
            if (Math.Abs(d) < 1e-9f) return o >= min && o <= max;
            float a = (min - o) / d, b = (max - o) / d;
            if (a > b) { var x = a; a = b; b = x; }
            t0 = Math.Max(t0, a);
            t1 = Math.Min(t1, b);
            return t0 <= t1;
        }
    }
}
