/*
 * Reuses GameObjects per prefab: every copy ever made stays listed under its prefab, and a copy
 * counts as free while it is inactive. Spawn activates a free copy or instantiates a new one, and
 * Preload makes inactive copies ahead of time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BoardGame.Pool
{
    /// <summary>
    /// Keeps every copy made of a prefab; Spawn hands out an inactive copy before making a new one.
    /// </summary>
    public static class SimplePool
    {
        /// <summary>
        /// Keyed by the prefab asset; each list holds active and inactive copies alike, so
        /// deactivating a spawned copy is what gives it back.
        /// </summary>
        private static readonly Dictionary<GameObject, List<GameObject>> _pools = new Dictionary<GameObject, List<GameObject>>();

        public static GameObject[] Preload(GameObject prefab, int quantity)
        {
            // A negative quantity is clamped, so Preload(prefab, -3) makes nothing and returns an
            // empty array.
            var preloads = new GameObject[Mathf.Max(quantity, 0)];
            for (var i = 0; i < preloads.Length; i++)
            {
                preloads[i] = Object.Instantiate(prefab);
                preloads[i].SetActive(false);
                GetPool(prefab).Add(preloads[i]);
            }
            return preloads;
        }

        public static int GetStackCount(GameObject prefab)
        {
            return GetPool(prefab).Count(copy => !copy.activeSelf);
        }

        public static GameObject Spawn(GameObject prefab)
        {
            var copy = GetPool(prefab).FirstOrDefault(pooled => !pooled.activeSelf);
            if (copy == null)
            {
                copy = Object.Instantiate(prefab);
                GetPool(prefab).Add(copy);
            }
            copy.SetActive(true);
            return copy;
        }

        public static void ClearPool()
        {
            // Only drops the lists; the copies stay in the scene, and later calls start new lists.
            _pools.Clear();
        }

        private static List<GameObject> GetPool(GameObject prefab)
        {
            List<GameObject> pool;
            if (!_pools.TryGetValue(prefab, out pool))
            {
                _pools[prefab] = pool = new List<GameObject>();
            }
            return pool;
        }
    }
}
