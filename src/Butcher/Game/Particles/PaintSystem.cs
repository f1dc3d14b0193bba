/*
 * Simulates up to 2500 paint droplets on the CPU, draws them as one point mesh with one vertex and
 * one color per slot, and stamps stain pixels into the level's foreground and background layers.
 * Spawn writes a droplet into a ring buffer whose index wraps, so once every slot has been used
 * the oldest slot is overwritten whether or not it is still alive. Each frame, Update moves every
 * live droplet and picks a texel from the stainTypes sprites based on how deeply the droplet is
 * buried. It then uploads vertices, colors and bounds. Awake must run before Spawn, because it
 * builds the arrays and the mesh and sets the static Current instance.
 */
using UnityEngine;
using Butcher.Game.Level;
using Butcher.InGameEditor;
using Butcher.Core;
using Butcher.Core.Pooling;

namespace Butcher.Game.Particles
{
    public class PaintSystem : PausableMonoBehaviour
    {
        /// <summary>
        /// Per-slot state of one droplet. Its position and color live in the parallel vertices and
        /// colors arrays at the same index, so all three must be updated together.
        /// </summary>
        public class Paint{
            public Vector2 speed;

            public bool child;
            public bool background;
            public bool collided;

            public float friction;

            public int stainType;
            public int colorX;
            public int colorY;
            public int stainTop;
            public int stainHeight;

            /// <summary>
            /// Counts consecutive frames the droplet has been fully enclosed by foreground mask
            /// pixels, capped at 7. Update uses it as a column offset into the stain sprite.
            /// </summary>
            public int collisionTime;

            public int life;
            public int maxLife;
        };

        /// <summary>
        /// Lower bound on the lifetime used in Update's background-painting test. With it, a
        /// droplet spawned with life 30 gets a threshold of 45, so it never paints the background
        /// unless its background flag is set.
        /// </summary>
        static int maxLife = 60;

        private static PaintSystem instance;

        public static PaintSystem Current { get { return instance; } }
        Paint[] paint;
        Color32[] colors;
        Vector3[] vertices;
        
        static int maxPaintParticles = 2500;
        int nextIndex = 0;

        private PaintSystem() { }

        /// <summary>
        /// Reuses the slot at nextIndex without checking whether it is alive. The stain sprite's
        /// texture rect supplies the top row and the height; colorX starts at its left column and
        /// colorY at a random row inside it. stainType must index stainTypes.
        /// </summary>
        public void Spawn(Vector2 pos, Vector2 vel, int life, bool child, Color32 visualColor, int stainType = 0, bool background = false)
        {
            Paint p = paint[nextIndex];
            p.speed = vel;
            p.child = child;
            p.life = life;
            p.maxLife = life;
            p.background = background;
            p.collided = false;

            // Per-droplet friction between 0.5 and 0.9. It multiplies the speed on each frame the
            // droplet is in the foreground or flagged as background.
            p.friction = .5f + .4f * Random.value;

            p.collisionTime = 0;

            //Type up
            p.stainType = stainType;
            Sprite stainSprite = this.stainTypes[stainType];

            p.stainTop = (int)stainSprite.textureRect.y;
            p.stainHeight = (int) stainSprite.textureRect.height;

            p.colorX = (int) stainSprite.textureRect.x;
            p.colorY = (int)(stainSprite.textureRect.y + stainSprite.textureRect.height * Random.value);

            colors[nextIndex] = visualColor;
            vertices[nextIndex] = pos;
            // Wraps at 2500: after slot 2499 the next spawn goes to slot 0.
            nextIndex = (nextIndex + 1) % maxPaintParticles;
        }

        /// <summary>
        /// Kills every droplet and makes its point transparent, so Update finds nothing alive and
        /// disables the renderer. Stains already written into the level layers stay.
        /// </summary>
        public void RemoveAllPaint()
        {
            for (int i = 0; i < this.paint.Length; i++)
            {
                paint[i].life = 0;
                colors[i] = new Color32(0,0,0,0);
            }
        }

        void Awake()
        {
            this.foreground = GameManager.defaultMask;
            instance = this;
            paint = new Paint[maxPaintParticles];
            vertices = new Vector3[maxPaintParticles];
            colors = new Color32[maxPaintParticles];
            this.renderer = GetComponent<Renderer>();

            for (int i = 0; i < paint.Length; i++)
            {
                paint[i] = new Paint();
                paint[i].life = 0;
                colors[i] = new Color32(0, 0, 0, 0);
            }

            var mf = GetComponent<MeshFilter>();
            // The mesh is built once with one point index per slot. Dead slots stay in it and are
            // hidden only by their zero-alpha color.
            mesh = mf.mesh = new Mesh();

            mesh.vertices = vertices;

            int[] indecies = new int[maxPaintParticles];
            for (int i = 0; i < indecies.Length; i++)
                indecies[i] = i;
            mesh.SetIndices(indecies, MeshTopology.Points, 0);
        }

        LayerMask foreground;
        Mesh mesh;
        new Renderer renderer;

        [SerializeField] Vector2 paintGravity = new Vector2(0, -.01f);
        [SerializeField] Sprite[] stainTypes;

        void Update()
        {
            // In editor mode the droplets are hidden and not advanced, so they resume from where
            // they stopped once the mode ends.
            if (EditorManager.Instance.IsEditorMode)
            {
                this.renderer.enabled = false;
                return;
            }

            LevelLayer foregroundLayer = LevelManager.Instance.Foreground;
            LevelLayer backgroundLayer = LevelManager.Instance.Background;

            // Bounds are gathered from the live droplets' new positions, and z stays 0.
            Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity);
            Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity);

            bool anything = false;

            for (int i = 0; i < paint.Length; i++)
            {
                Paint cParticle = paint[i];
                if (cParticle.life > 0)
                {
                    Vector3 pos = vertices[i];
                    Color32 visualColor = colors[i];
                    bool inForeground = false;
                    anything = true;

                    cParticle.life--;

                    inForeground = foregroundLayer.CheckMask(pos, this.foreground);

                    if (inForeground)
                    {
                        // A droplet with open space on any side resets collisionTime, so only
                        // droplets surrounded by solid pixels count up toward 7.
                        if (!foregroundLayer.CheckMask(pos + Vector3.up, this.foreground) || !foregroundLayer.CheckMask(pos + Vector3.down, this.foreground) || !foregroundLayer.CheckMask(pos + Vector3.right, this.foreground) || !foregroundLayer.CheckMask(pos + Vector3.left, this.foreground))
                        {
                            cParticle.collisionTime = 0;
                        }
                        else if (cParticle.collisionTime < 7)
                        {
                            cParticle.collisionTime++;
                        }
                    }
                    else if (!inForeground)
                    {
                        cParticle.collisionTime = 0;
                    }

                    // Paints the background during the first frames of a long life, or on every
                    // frame for background droplets. Example: maxLife 100 gives a threshold of
                    // max(100,60)-15 = 85, so life values 99 down to 86 pass, which is 14 frames.
                    if (cParticle.life > (Mathf.Max(cParticle.maxLife, maxLife) - 15) || cParticle.background)
                    {
                        backgroundLayer.PutPixel(pos, cParticle.colorX + 7, cParticle.colorY);
                    }

                    if (cParticle.background)
                    {
                        cParticle.speed *= cParticle.friction;
                    }

                    if (cParticle.life % 16 == 0)
                    {
                        // On every 16th life value, colorY moves to a new row computed from
                        // stainHeight and stainTop, so the stain color shifts slowly over time.
                        cParticle.colorY = ((cParticle.colorY + 1) % cParticle.stainHeight) + cParticle.stainTop;
                    }

                    if (inForeground)
                    {
                            // Inside the foreground the column grows with collisionTime, from
                            // colorX to colorX+7. Outside it is always colorX+7.
                            foregroundLayer.PutPixel(pos, cParticle.colorX + cParticle.collisionTime, cParticle.colorY);
                            if (!cParticle.collided)
                            {
                                // The first contact with the foreground adds 40 frames of life.
                                // The collided flag keeps this from happening again.
                                cParticle.life += 40;
                                cParticle.collided = true;
                            }
                            cParticle.speed *= cParticle.friction;
                            // Small sideways wobble; the i*113 term gives each slot a different
                            // phase.
                            pos.x += Mathf.Sin(Time.time + i * 113) * 0.01f;
                    }
                    else
                    {
                        foregroundLayer.PutPixel(pos, cParticle.colorX + 7, cParticle.colorY);
                        // Airborne droplets lose 1% of their speed per frame before gravity is
                        // added.
                        cParticle.speed *= 0.99f;
                    }
                    cParticle.speed += this.paintGravity;
                    pos += (Vector3) cParticle.speed;

                    if (!inForeground && cParticle.child)
                    {
                        // While airborne, a child droplet trails a new non-child droplet every 10
                        // life values, at a tenth of its speed and with 30 frames of life. Being
                        // non-child, these never spawn further droplets. The new droplet takes the
                        // next ring slot, which can be one this loop has not reached yet.
                        if (cParticle.life % 10 == 0)
                        {
                            this.Spawn(pos, cParticle.speed * 0.1f, 30, false, visualColor, cParticle.stainType, cParticle.background);
                        }
                    }

                    min.x = Mathf.Min(pos.x, min.x);
                    min.y = Mathf.Min(pos.y, min.y);

                    max.x = Mathf.Max(pos.x, max.x);
                    max.y = Mathf.Max(pos.y, max.y);

                    vertices[i] = pos;

                    // The transparent color hides the point now that the slot is dead.
                    if (cParticle.life == 0)
                    {
                        colors[i] = new Color32(0, 0, 0, 0);
                    }
                }
            }

            // The mesh is uploaded only when at least one droplet was alive this frame; otherwise
            // the renderer is turned off.
            if (anything)
            {
                mesh.vertices = vertices;
                mesh.colors32 = colors;

                Bounds bounds = new Bounds();
                bounds.SetMinMax(min, max);
                mesh.bounds = bounds;

                this.renderer.enabled = true;
            }
            else
            {
                this.renderer.enabled = false;
            }
        }
    }
}
