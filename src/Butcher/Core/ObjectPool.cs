/*
 * Singleton pool that, at Awake, creates the configured number of inactive copies of each listed
 * prefab under a per-prefab parent object. Static Next calls activate the next copy in round-robin
 * order and send it OnRevive. Done only sends OnReset, and DeactivateAll turns off every copy.
 * Nothing tracks which copies are in use, so once all are out, Next reuses the oldest one. The
 * static calls need this component's Awake to have run first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Butcher.Core {
    public class ObjectPool : MonoBehaviour {

        [Serializable]
        public class TypeCount {
            public GameObject obj;
            public int amount;
        }

        public class Pool {
            public List<GameObject> objects;
            public int counter;

            /// <summary>
            /// The size only sets list capacity, and the prefab is only logged; Awake fills the
            /// list.
            /// </summary>
            public Pool(GameObject obj, int size) {
                Debug.Log("Creating pool for " + obj + ", size: " + size);
                objects = new List<GameObject>(size);
            }

            public GameObject Next() {
                if (objects.Count == 0) return null;

                // The counter cycles through the list: with 3 objects, successive calls return
                // indices 0, 1, 2, 0 and so on.
                GameObject next = objects[counter];
                counter = (counter + 1) % objects.Count;
                return next;
            }
        }

        /// <summary>
        /// Set by Awake, so the last ObjectPool to wake becomes the one all static calls use.
        /// </summary>
        private static ObjectPool instance;

        [SerializeField]
        private TypeCount[] types;

        private Dictionary<GameObject, Pool> pool;

        public static ObjectPool Instance {
            get { return instance; }
        }

        private ObjectPool() { }

        public static T Next<T>(T prefab) where T : MonoBehaviour {
            return instance.NextObj(prefab);
        }

        public static GameObject Next(GameObject prefab) {
            return instance.NextObj(prefab);
        }

        public static void DeactivateAll() {
            instance.DeactivateAllObjects();
        }

        /// <summary>
        /// Nothing is deactivated or returned to the pool; the object only receives OnReset.
        /// </summary>
        public static void Done(MonoBehaviour obj) {
            obj.SendMessage("OnReset", SendMessageOptions.DontRequireReceiver);
        }

        void Awake() {
            instance = this;
            pool = new Dictionary<GameObject, Pool>();

            for (int i = 0; i < types.Length; i++) {
                ObjectPool.TypeCount typeCount = types[i];
                // One parent per prefab, named from the prefab's name and its runtime type, keeps
                // the copies grouped in the hierarchy.
                Transform parent = new GameObject(typeCount.obj.name + " : " + typeCount.obj.GetType()).transform;
                parent.parent = base.transform;

                // Each prefab may appear only once in types; a repeat throws.
                if (pool.ContainsKey(typeCount.obj)) throw new UnityException("Prefab " + typeCount.obj + " is already used.");

                Pool newPool = new Pool(typeCount.obj, typeCount.amount);
                this.pool[typeCount.obj] = newPool;
                for (int j = 0; j < typeCount.amount; j++) {
                    GameObject pooled = Instantiate(typeCount.obj, Vector3.zero, Quaternion.identity);
                    pooled.transform.parent = parent;
                    // Copies start inactive and are only switched on when handed out by Next.
                    pooled.gameObject.SetActive(false);
                    newPool.objects.Add(pooled);
                }
            }
        }

        private void DeactivateAllObjects() {
            foreach (var pool in this.pool.Values) {
                foreach (var obj in pool.objects) {
                    obj.gameObject.SetActive(false);
                }
            }
        }

        T NextObj<T>(T prefab) where T : MonoBehaviour {
            // Looks up the pool by the component's GameObject, so the component must sit on the
            // pooled prefab's root.
            GameObject next = NextObj(prefab.gameObject);
            if (next != null) return next.GetComponent<T>();
            return null;
        }

        GameObject NextObj(GameObject prefab) {
            if (prefab == null) throw new UnityException("Prefab is null.");

            if (pool.ContainsKey(prefab)) {
                GameObject next = pool[prefab].Next();
                next.gameObject.SetActive(true);
                next.SendMessage("OnRevive", SendMessageOptions.DontRequireReceiver);
                return next;
            }

            throw new UnityException("No such prefab in pool: " + prefab + ".");
        }
    }
}
