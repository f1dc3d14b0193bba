/*
 * Gives each enabled object an ID from a shared pool and turns it into a 16-bit sort order band.
 * It then pushes that order to every RelativeOrder component beneath it. IDs are taken in OnEnable
 * and returned in OnDisable, so reused IDs come back last-freed first. Changing the layer name or
 * order in layer refreshes all those RelativeOrders.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Butcher.Core
{
    public class ComplexObject : MonoBehaviour
    {
        public int orderInLayer;
        ushort instanceID;
        short order;
        static ushort instances = 0;
        static Stack<ushort> freeInstances = new Stack<ushort>();
        static short beginning = -32768;
        public static ushort Next()
{
            // Freed IDs are reused before the counter grows, keeping orders compact.
            if (freeInstances.Count > 0) return freeInstances.Pop();
            return instances++;
        }
        public static void Free(int instanceID) => Free((ushort)instanceID);
        public static void Free(ushort instanceID) => freeInstances.Push(instanceID);
        void OnEnable()
        {
            instanceID = Next();
            UpdateOrder();
            UpdateStructure();
        }
        private void OnDisable()
        {
            Free(instanceID);
        }
        static short orderInLayerStep = 6;
        static short partStep = 1;
        public string sortingLayerName = "Default";
        public string SortingLayerName {
            get => sortingLayerName;
            set {
                sortingLayerName = value; UpdateStructure();
            }
        }
        public float OrderInLayer {
            get => orderInLayer;
            set {
                // The float is truncated to int before the order is recomputed.
                orderInLayer = (int)value; UpdateOrder(); UpdateStructure();
            }
        }
        public int ComplexObjectID => instanceID;
        public int Order => order;
        public static int PartStep => partStep;

        /// <summary>
        /// Each ID owns a band of orderInLayerStep (6) values above −32768, offset by its midpoint
        /// (6&gt;&gt;1 = 3) plus orderInLayer. ID 2 with orderInLayer 1 gives 1 + 12 + 3 − 32768 =
        /// −32752.
        /// </summary>
        void UpdateOrder() => order = (short)(orderInLayer + instanceID * orderInLayerStep + (orderInLayerStep >> 1) + beginning);
        public void UpdateStructure()
        {
            // Includes components on this object as well as its children; each is pointed at this
            // object before its order is recomputed.
            RelativeOrder[] components = GetComponentsInChildren<RelativeOrder>();
            foreach (RelativeOrder c in components) {
                c.parent = this;
                c.UpdateOrder();
            }
        }

        public void UpdateOneChild(RelativeOrder child)
        {
            if (child != null) {
                child.parent = this;
                child.UpdateOrder();
            }
        }
    }
}
