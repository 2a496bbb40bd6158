// Stand-in for the EZ Object Pools asset-store plugin: a pool GameObject holding inactive copies
// of a template as its children, handing out the next free (inactive) one.
using System.Collections.Generic;
using UnityEngine;

namespace EZObjectPools
{
    public class EZObjectPool : MonoBehaviour
    {
        static readonly Dictionary<string, EZObjectPool> sharedPools = new Dictionary<string, EZObjectPool>();

        GameObject template;
        int poolSize;
        bool autoResize;

        /// <summary>The copies the pool has made so far, in use or not.</summary>
        [HideInInspector] public List<GameObject> ObjectList = new List<GameObject>();

        /// <summary>Makes a GameObject named poolName holding the pool. With instantiateImmediate the
        /// size copies are made now, else one at a time as needed; a shared pool of that name that
        /// still exists is returned instead of a new one.</summary>
        public static EZObjectPool CreateObjectPool(GameObject template, string poolName, int size, bool autoResize, bool instantiateImmediate, bool shared)
        {
            if (template == null) { Debug.LogError("EZObjectPool " + poolName + ": the template is null."); return null; }
            if (shared && sharedPools.TryGetValue(poolName, out EZObjectPool existing) && existing != null) return existing;
            EZObjectPool pool = new GameObject(poolName).AddComponent<EZObjectPool>();
            pool.template = template;
            pool.poolSize = size;
            pool.autoResize = autoResize;
            if (shared) sharedPools[poolName] = pool;
            if (instantiateImmediate) for (int i = 0; i < size; i++) pool.AddCopy();
            return pool;
        }

        GameObject AddCopy()
        {
            GameObject copy = Instantiate(template, transform);
            copy.SetActive(false);
            ObjectList.Add(copy);
            return copy;
        }

        /// <summary>Places the next inactive copy at pos/rot and activates it; false when every copy
        /// is in use and the pool may not grow (an autoResize pool makes another copy).</summary>
        public bool TryGetNextObject(Vector3 pos, Quaternion rot, out GameObject obj)
        {
            ObjectList.RemoveAll(o => o == null);
            obj = ObjectList.Find(o => !o.activeSelf);
            if (obj == null && (autoResize || ObjectList.Count < poolSize)) obj = AddCopy();
            if (obj == null) return false;
            obj.transform.SetPositionAndRotation(pos, rot);
            obj.SetActive(true);
            return true;
        }
    }
}
