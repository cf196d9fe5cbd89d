// Stand-in for the engine's ray tests against colliders (Physics.RaycastAll, Collider.Raycast): a ray
// is tested against the enabled sphere and box colliders of active objects, in world space with the
// transforms' position, rotation and scale, as the engine's physics scene does.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    static class Colliders
    {
        internal static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Player.AllGameObjects().Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0).SelectMany(g => g.GetComponents<Collider>()))
                if (Raycast(c, ray, out RaycastHit hit, maxDistance)) hits.Add(hit);
            return hits.ToArray();
        }

        internal static bool Raycast(Collider c, Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default(RaycastHit);
            if (!c.enabled || !c.gameObject.activeInHierarchy) return false;
            Transform t = c.transform;
            if (c is SphereCollider s)
            {
                Vector3 scale = t.lossyScale;
                float r = s.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
                // A sphere keeps its shape under any scale: test it in world space.
                Vector3 center = t.TransformPoint(s.center), oc = ray.origin - center;
                float b = Vector3.Dot(oc, ray.direction), disc = b * b - (oc.sqrMagnitude - r * r);
                if (disc < 0f) return false;
                float dist = -b - Mathf.Sqrt(disc);
                if (dist < 0f) dist = -b + Mathf.Sqrt(disc);
                if (dist < 0f || dist > maxDistance) return false;
                Vector3 point = ray.GetPoint(dist);
                hit = new RaycastHit { point = point, normal = (point - center).normalized, distance = dist, collider = c };
                return true;
            }
            else if (c is BoxCollider box)
            {
                // The ray in the box's local space, where the box is aligned with the axes.
                Vector3 o = t.InverseTransformPoint(ray.origin), d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
                Vector3 min = box.center - box.size * 0.5f, max = box.center + box.size * 0.5f;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                int axis = 0;
                for (int i = 0; i < 3; i++)
                {
                    if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
                    float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                    if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                    if (t1 > near) { near = t1; axis = i; }
                    far = Mathf.Min(far, t2);
                }
                if (near > far || far < 0f) return false;
                float enter = near >= 0f ? near : far;
                Vector3 localNormal = Vector3.zero;
                localNormal[axis] = d[axis] > 0f ? -1f : 1f;
                Vector3 point = t.TransformPoint(o + d * enter);
                float dist = Vector3.Distance(ray.origin, point);
                if (dist > maxDistance) return false;
                hit = new RaycastHit { point = point, normal = t.TransformDirection(localNormal).normalized, distance = dist, collider = c };
                return true;
            }
            return false;
        }
    }
}
