// Part of a stand-in for the Unity engine (UnityEngine): Collider2D, Physics2D.RaycastAll and
// RaycastHit2D. There is no physics simulation: a ray is tested against every active, enabled
// Collider2D taken as an axis-aligned box around its transform's world position.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        Vector2 m_Size;
        bool m_HasSize;

        /// <summary>Stand-in: the box's size before the transform's scale. Unset, it is the
        /// RectTransform's sizeDelta (UI objects) or 1 x 1.</summary>
        public Vector2 size
        {
            get
            {
                if (m_HasSize) return m_Size;
                RectTransform rt = transform as RectTransform;
                return rt != null ? rt.sizeDelta : Vector2.one;
            }
            set { m_Size = value; m_HasSize = true; }
        }

        internal void GetBox(out float minX, out float minY, out float maxX, out float maxY)
        {
            Vector3 c = transform.position;
            Vector3 s = transform.lossyScale;
            Vector2 sz = size;
            float hx = Math.Abs(sz.x * s.x) / 2f, hy = Math.Abs(sz.y * s.y) / 2f;
            minX = c.x - hx; maxX = c.x + hx;
            minY = c.y - hy; maxY = c.y + hy;
        }
    }

    public struct RaycastHit2D
    {
        Collider2D m_Collider;

        internal RaycastHit2D(Collider2D collider)
        {
            m_Collider = collider;
        }

        public Collider2D collider
        {
            get { return m_Collider; }
        }
    }

    public class Physics2D
    {
        /// <summary>Every active, enabled Collider2D whose box the ray from origin along direction
        /// meets within distance, nearest first.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
        {
            var hits = new List<KeyValuePair<float, Collider2D>>();
            float len = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y);
            float dx = len > 0f ? direction.x / len : 0f, dy = len > 0f ? direction.y / len : 0f;
            foreach (Collider2D col in Object.FindObjectsOfType<Collider2D>())
            {
                if (!col.isActiveAndEnabled) continue;
                col.GetBox(out float minX, out float minY, out float maxX, out float maxY);
                float tMin = 0f, tMax = distance;
                if (!Slab(origin.x, dx, minX, maxX, ref tMin, ref tMax)) continue;
                if (!Slab(origin.y, dy, minY, maxY, ref tMin, ref tMax)) continue;
                hits.Add(new KeyValuePair<float, Collider2D>(tMin, col));
            }
            hits.Sort((a, b) => a.Key.CompareTo(b.Key));
            var result = new RaycastHit2D[hits.Count];
            for (int i = 0; i < hits.Count; i++) result[i] = new RaycastHit2D(hits[i].Value);
            return result;
        }

        static bool Slab(float o, float d, float min, float max, ref float tMin, ref float tMax)
        {
            if (d == 0f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
            if (t1 > tMin) tMin = t1;
            if (t2 < tMax) tMax = t2;
            return tMin <= tMax;
        }
    }
}
