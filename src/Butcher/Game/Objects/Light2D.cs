/*
 * Draws a 2D light as a sprite sized by the transform scale and, when shadows are on, builds a
 * shadow mesh from the edges of nearby mesh colliders. All lights share a static pool of sorting
 * orders. Each enabled light holds one slot: the shadow draws at the slot and the light sprite one
 * order above it. The slot goes back on a free stack when the light is disabled. Awake must run
 * before the setters are used, since it creates the mesh and fetches the sprite renderer they rely
 * on. LateUpdate rebuilds the shadow only after a move or a forced update, then refreshes the
 * shadow's scale and clamp rectangle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Butcher.Game.Objects
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class Light2D : MonoBehaviour
    {
        /// <summary>
        /// Lowest sorting order handed out; any sortingSlot below this value means the light holds
        /// no slot.
        /// </summary>
        private static short minSortingLayer = short.MinValue;
        /// <summary>
        /// Step between slots, leaving room for the shadow at the slot and the sprite at slot + 1.
        /// </summary>
        private static short sortingDistance = 2;
        /// <summary>
        /// Slots returned by disabled lights; they are reused before lastSortingLayer advances.
        /// </summary>
        private static Stack<short> freeSlots = new Stack<short>();
        /// <summary>
        /// Next never-used slot: it starts at -32768 and grows by 2, giving -32768, -32766, -32764
        /// and so on.
        /// </summary>
        private static short lastSortingLayer = minSortingLayer;
        
        [SerializeField] private MeshFilter shadow;
        
        private SpriteRenderer spriteRenderer;
        /// <summary>
        /// -65536 is below minSortingLayer, so the first AcquireNewSlot allocates a slot.
        /// </summary>
        private int sortingSlot = -65536;
        /// <summary>
        /// Starts at (-100, 0, 0), so a light placed anywhere else rebuilds its shadow on the first
        /// LateUpdate.
        /// </summary>
        private Vector3 oldPosition = Vector3.left*100;
        [SerializeField] private Color color = Color.white;
        [SerializeField] private float intensity = 1;
        private bool isOn = true;
        
        [SerializeField] private bool castShadows;
        [SerializeField] private LayerMask shadowCastMask;
        
        private MaterialPropertyBlock materialBlock;
        private Mesh mesh;
        /// <summary>
        /// Set by size changes and OnForceShadowUpdate so LateUpdate rebuilds the shadow even when
        /// the light has not moved.
        /// </summary>
        private bool forceUpdate;
        
        /// <summary>
        /// Reused buffers for the shadow mesh, cleared at the start of each UpdateShadow; a local
        /// array there hides this field, hence this.vertices.
        /// </summary>
        private List<Vector3> vertices = new List<Vector3>();
        private List<int> indices = new List<int>();

        private Renderer shadowRenderer;
        
        /// <summary>
        /// Width is the transform's x scale. The setter rounds and clears the lowest bit so the
        /// size stays even (7.6 becomes 8; 5.2 becomes 5, then 4), and it resets the z scale to 1.
        /// </summary>
        public float Width
        {
            get { return transform.localScale.x; }
            set
            {
                forceUpdate = true;
                transform.localScale = new Vector3(Mathf.RoundToInt(value) & 0xFFFFFFFE, transform.localScale.y, 1);
            }
        }
        
        /// <summary>
        /// Same even rounding as Width, applied to the y scale.
        /// </summary>
        public float Height
        {
            get { return transform.localScale.y; }
            set
            {
                forceUpdate = true;
                transform.localScale = new Vector3(transform.localScale.x, Mathf.RoundToInt(value) & 0xFFFFFFFE, 1);
            }
        }

        /// <summary>
        /// The sprite shows color multiplied by intensity, alpha included, so white at intensity
        /// 0.5 gives (0.5, 0.5, 0.5, 0.5).
        /// </summary>
        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                spriteRenderer.color = color * intensity;
            }
        }

        public float Intensity
        {
            get { return intensity; }
            set
            {
                intensity = value;
                if (spriteRenderer)
                {
                    spriteRenderer.color = color * intensity;
                }
            }
        }

        public bool IsOn
        {
            get { return isOn; }
            set
            {
                isOn = value;
                if (spriteRenderer != null) spriteRenderer.enabled = isOn;
                if (shadowRenderer != null) shadowRenderer.enabled = isOn;
            }
        }
        
        public bool CastShadows
        {
            get { return castShadows; }
            set
            {
                // Size is captured first and reassigned at the end, so both setters round it to
                // even values again and set forceUpdate, and LateUpdate rebuilds the shadow.
                var oldWidth = Width;
                var oldHeight = Height;
                castShadows = value;
                if (shadow != null)
                {
                    if (castShadows)
                    {
                        // The mesh is rebuilt before the shadow object is shown, so it does not
                        // appear with old geometry.
                        UpdateShadow();
                        shadow.gameObject.SetActive(true);
                    }
                    else
                    {
                        shadow.gameObject.SetActive(false);
                    }
                }
                // Keeps an already held slot but reapplies the sorting orders and fetches the
                // shadow renderer.
                UpdateSortingOrder();
                Width = oldWidth;
                Height = oldHeight;
            }
        }

        //initialization of fields
        void Awake () 
        {
            // The mesh exists only when a shadow filter is assigned; UpdateShadow writes into it.
            if (shadow != null)
            {
                mesh = new Mesh();
                shadow.sharedMesh = mesh;
            }
            
            spriteRenderer = GetComponent<SpriteRenderer>();
            spriteRenderer.enabled = isOn;

            // The setters rerun here to push serialized values to the renderers. CastShadows also
            // acquires the sorting slot, so spriteRenderer and mesh must already be set.
            Intensity = intensity;
            Color = color;
            CastShadows = castShadows;
        }
        
        // Use this for initialization
        void Start () 
        {
            // LateUpdate uses this block, and Unity runs LateUpdate only after Start.
            materialBlock = new MaterialPropertyBlock();
        }
        
        private void OnDisable()
        {
           // Returns the slot so another light can use it while this one is disabled.
           FreeOwnSlot();
        }
        
        private void OnEnable()
        {
            // Unity calls OnEnable after Awake. The slot taken there through CastShadows is kept,
            // because sortingSlot is already valid.
            AcquireNewSlot();

            if (CastShadows && shadow != null) UpdateShadow();
        }

        private void AcquireNewSlot()
        {
            // Allocates only when no slot is held, so repeated calls keep the same slot.
            if (sortingSlot < minSortingLayer)
            {
                sortingSlot = GetFreeSortingOrder();
            }

            if (shadow != null)
            {
                shadowRenderer = shadow.GetComponent<Renderer>();
                shadowRenderer.enabled = isOn;
                shadowRenderer.sortingLayerName = spriteRenderer.sortingLayerName;
                shadowRenderer.sortingOrder = sortingSlot;
                // For example, slot -32766 puts the shadow at -32766 and the sprite at -32765.
                spriteRenderer.sortingOrder = shadowRenderer.sortingOrder + 1;
            }
            else
            {
                spriteRenderer.sortingOrder = sortingSlot;
            }
        }
        
        private void FreeOwnSlot()
        {
            if (sortingSlot >= minSortingLayer)
            {
                // The stored value is the slot itself, read back from whichever renderer was given
                // it.
                var slotToStore = (short) (shadow != null ? shadow.GetComponent<Renderer>().sortingOrder : spriteRenderer.sortingOrder);
                freeSlots.Push(slotToStore);
                // -32769 marks the slot as released; it is below minSortingLayer, so the next
                // AcquireNewSlot allocates again.
                sortingSlot = minSortingLayer - 1;
            }
        }

        public void UpdateSortingOrder()
        {
            AcquireNewSlot();
        }
        
        /// <summary>
        /// Freed slots are reused last-in first-out before any new slot is taken from
        /// lastSortingLayer.
        /// </summary>
        private static int GetFreeSortingOrder()
        {
            if (freeSlots.Count > 0)
            {
                return freeSlots.Pop();
            }
            var returnee = lastSortingLayer;
            lastSortingLayer += sortingDistance;
            return returnee;
        }
        
        /// <summary>
        /// Rebuilds the shadow mesh from MeshCollider edges near the light. Index pairs of submesh
        /// 0 are read as edges and moved to light-relative coordinates by the collider's position
        /// only. Each edge is back-face culled and kept if either end lies in the square of 95% of
        /// the half width. A kept edge becomes a quad from its ends to their outward projections,
        /// plus up to two corner vertices.
        /// </summary>
        private void UpdateShadow()
        {
            // The search radius uses only the x scale, so Height does not change which colliders
            // are found.
            float halfSize = transform.localScale.x * .5f;
            
            Collider[] hits = Physics.OverlapSphere(transform.position, halfSize, shadowCastMask);
            Vector3[] vertices;
            int[] triangles;
            int helperCount = 0;
            var vertOffset = Vector3.zero;
            Vector2 normal = Vector2.zero;
            // Shrinks the square used for the inclusion test and the helper corners to 95% of the
            // half width; width 20 gives 9.5.
            halfSize *= .95f;
            this.vertices.Clear();
            indices.Clear();

            for (int i = 0; i < hits.Length; ++i)
            {
                MeshCollider col = hits[i] as MeshCollider;

                if (col != null)
                {
                    vertices = col.sharedMesh.vertices;
                    triangles = col.sharedMesh.GetIndices(0);
                    vertOffset = col.transform.position - transform.position;

                    for (int j = 0; j + 1 < triangles.Length;)
                    {
                        Vector3 a = vertices[triangles[j]];
                        Vector3 b = vertices[triangles[j + 1]];
                        // An edge with an end below z = 0 advances by one index, not two, so the
                        // next pair starts at b.
                        if (a.z < 0 || b.z < 0)
                        {
                            j++;
                            continue;
                        }
                        a.x += vertOffset.x;
                        a.y += vertOffset.y;
                        b.x += vertOffset.x;
                        b.y += vertOffset.y;

                        // Culled edges still advance by a full pair.
                        if (Cull(ref normal, ref a, ref b))
                        {
                            j += 2;
                            continue;
                        }
                        
                        if ((a.x > -halfSize && a.y > -halfSize && a.x < halfSize && a.y < halfSize) ||
                            (b.x > -halfSize && b.y > -halfSize && b.x < halfSize && b.y < halfSize))
                        {
                            // Z is flattened so the mesh lies in the light's plane and CastVector
                            // measures distance in x and y only.
                            a.z = 0;
                            b.z = 0;
                            
                            // Per-edge vertex layout: a, b, projected b, projected a, then any
                            // helper corners. CreateTriangles depends on this order.
                            var firstIndex = this.vertices.Count;
                            
                            this.vertices.Add(a);
                            this.vertices.Add(b);

                            // CastVector changes a and b in place, so CreateHelperVertex below
                            // sees the projected points.
                            CastVector(halfSize, ref b);
                            this.vertices.Add(b);
                            
                            CastVector(halfSize, ref a);
                            this.vertices.Add(a);
                    
                            helperCount = CreateHelperVertex(halfSize, ref normal, ref a, ref b);
                            CreateTriangles(helperCount, firstIndex);
                        }
                        
                        j += 2;
                    }
                }
            }
            
            
            // Cleared even when nothing is found, so a light with no nearby edges shows no shadow.
            mesh.Clear();

            // A triangle needs at least three vertices; each kept edge adds at least four.
            if (this.vertices.Count >= 3)
            {
                mesh.vertices = this.vertices.ToArray();
                mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
                // Bounds use the shrunk half size: width 20 gives a cube of side 19 around the
                // origin.
                mesh.bounds = new Bounds(Vector3.zero, Vector3.one * halfSize * 2);
            }
        }

        /// <summary>
        /// Floors x and y toward negative infinity, so -0.5 becomes -1; z is left unchanged.
        /// </summary>
        private static void FixVertex(ref Vector3 a)
        {
            a.x = Mathf.Floor(a.x);
            a.y = Mathf.Floor(a.y);
        }

        void LateUpdate()
        {
            if (castShadows && shadow != null)
            {
                if (forceUpdate || oldPosition != transform.position)
                {
                    UpdateShadow();
                    oldPosition = transform.position;
                    shadow.transform.position = oldPosition;
                    forceUpdate = false;

                    // Rounded half width: width 10 gives 5.
                    var halfWidth = Mathf.Round(Width * .5f);
                    shadow.transform.position = oldPosition;
                    // oldPosition was just set to the current position, so offset is zero and
                    // _Clamp is the centered square; width 10 gives (-5, -5, 5, 5).
                    var offset = (Vector2) (transform.position - oldPosition);
                    // Inverse width scale: width 8 gives 0.125.
                    shadow.transform.localScale = Vector3.one / Width;
                    materialBlock.AddVector("_Clamp", new Vector4(-halfWidth + offset.x, -halfWidth + offset.y, halfWidth + offset.x, halfWidth + offset.y));
                    shadowRenderer.SetPropertyBlock(materialBlock);
                }
            }
        }

        /// <summary>
        /// Makes the next LateUpdate rebuild the shadow even if the light has not moved.
        /// </summary>
        private void OnForceShadowUpdate()
        {
            forceUpdate = true;
        }

        /// <summary>
        /// n is the edge direction turned into a normal. The edge is culled when n points against
        /// the midpoint as seen from the light. For a = (1, 0) and b = (0, 1), n = (1, 1) and the
        /// dot product is 1, so the edge is kept. Swapping a and b gives -1, so it is culled. n
        /// stays set for CreateHelperVertex.
        /// </summary>
        private static bool Cull(ref Vector2 n, ref Vector3 a, ref Vector3 b)
        {
            n.x = b.y - a.y;
            n.y = a.x - b.x;
            float x = (a.x + b.x) * 0.5f;
            float y = (a.y + b.y) * 0.5f;
            return (n.x * x) + (n.y * y) < 0;
        }

        /// <summary>
        /// Multiplying by 1 + 8*scale/|v| adds exactly 8*scale to the distance from the light; with
        /// scale 9.5, a point at distance 5 moves to distance 81.
        /// </summary>
        private static void CastVector(float scale, ref Vector3 vec)
        {
            float magnitude = vec.magnitude;
            float mulVal = 1 + 8 * scale / magnitude;
            vec.x = vec.x * mulVal;
            vec.y = vec.y * mulVal;
        }
        
        /// <summary>
        /// Adds a corner of the square when the projected ends lie on opposite sides of a diagonal:
        /// rightBorder for y = x, leftBorder for y = -x. The sign of each corner comes from n. For
        /// outA = (5, -3) and outB = (3, 5), -x + y gives -8 and 2, so rightBorder holds. The
        /// returned count of 0 to 2 picks the index pattern in CreateTriangles.
        /// </summary>
        private int CreateHelperVertex(float radius, ref Vector2 n, ref Vector3 a, ref Vector3 b)
        {
            bool leftBorder = (a.x + a.y) * (b.x + b.y) < 0;
            bool rightBorder = (-a.x + a.y) * (-b.x + b.y) < 0;

            var xSign = n.x + n.y > 0 ? 1 : -1;
            var ySign = -n.x + n.y > 0 ? 1 : -1;
            
            int counter = 0;
            
            if (rightBorder)
            {
                // When present this corner sits at offset 4, before any left-border corner.
                vertices.Add(new Vector3(radius, +radius) * xSign);
                counter++;
            }
            
            if (leftBorder)
            {
                vertices.Add(new Vector3(-radius, +radius) * ySign);
                counter++;
            }

            return counter;
        }

        /// <summary>
        /// Offsets are relative to the edge's first vertex: 0 a, 1 b, 2 projected b, 3 projected a,
        /// 4 and 5 helpers.
        /// </summary>
        private void CreateTriangles(int helperCount, int index)
        {
            // helper count == 2 -> a b outB outA hlpOut
            // helperCount == 1 -> a b outB outA
            // == 0 -> a b outB outA
            
            switch (helperCount)
            {
                // Two helpers at offsets 4 and 5 add three triangles that join them to the
                // projected ends.
                case 2:
                    indices.Add(index);
                    indices.Add(index+1);
                    indices.Add(index+3);
                    
                    indices.Add(index+1);
                    indices.Add(index+2);
                    indices.Add(index+3);
                    
                    indices.Add(index+2);
                    indices.Add(index+4);
                    indices.Add(index+3);
                    
                    indices.Add(index+2);
                    indices.Add(index+5);
                    indices.Add(index+3);
                    
                    indices.Add(index+3);
                    indices.Add(index+4);
                    indices.Add(index+5);
                    break;
                // One helper at offset 4 fans three triangles around it, across a-b, b-outB and
                // outA-a.
                case 1:
                    indices.Add(index);
                    indices.Add(index+1);
                    indices.Add(index+4);
                    
                    indices.Add(index+1);
                    indices.Add(index+2);
                    indices.Add(index+4);
                    
                    indices.Add(index);
                    indices.Add(index+4);
                    indices.Add(index+3);
                    break;
                // With no helpers, the quad splits into (a, b, outB) and (a, outB, outA).
                case 0:
                    indices.Add(index);
                    indices.Add(index+1);
                    indices.Add(index+2);
                    
                    indices.Add(index);
                    indices.Add(index+2);
                    indices.Add(index+3);
                    break;
            }
        }
    }
}
