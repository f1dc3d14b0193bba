/*
 * Keeps a paintable copy of an object's sprite as a texture whose pixels hold positions encoded by
 * Utils.EncodePosition; painting rewrites which positions the pixels hold. UpdateSprite builds the
 * buffer from the original sprite, plus topPaintableMargin extra rows on top. The paint methods
 * turn a world position into buffer coordinates and write through PutPixelInside or
 * PutPixelOutside. UpdateTexture uploads changes at most 30 times a second. GetColors and
 * ResetColors copy the buffer out and back in.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Experimental.U2D;
using UnityShared.Common;
using Random = UnityEngine.Random;

namespace Butcher.Game.Objects
{
    [RequireComponent(typeof(MeshRenderer))]
    public class PaintableObject : MonoBehaviour
    {
        [SerializeField] Color tint = Color.white;
        [SerializeField] private Sprite originalSprite;
        private Texture2D ownTexture;
        private Color32[] ownColors;
        private Color32[] ownSpriteColors;
        private MeshRenderer meshRenderer;
        /// <summary>
        /// Dirty flags: the sprite flag makes Update rebuild the whole buffer, and the texture flag
        /// makes UpdateTexture upload it.
        /// </summary>
        private bool needsSpriteUpdate;
        private bool needsTextureUpdate;
        /// <summary>
        /// Extra rows above the sprite, which only PutPixelOutside may paint.
        /// </summary>
        [SerializeField] public int topPaintableMargin = 4;

        /// <summary>
        /// Caps on the buffer size taken from the sprite rect.
        /// </summary>
        [HideInInspector] public int maxWidth = 1024;
        [HideInInspector] public int maxHeight = 1024;

        /// <summary>
        /// Shared by all instances and loaded in Awake through Utils.LoadLevelTextures.
        /// </summary>
        private static Texture mainTex;

        public Sprite OriginalSprite
        {
            get { return originalSprite; }
            set
            {
                originalSprite = value;
                needsSpriteUpdate = true;
            }
        }

        private void OnBecameVisible()
        {
            // Enabling follows visibility, so Update, and with it sprite rebuilds, pauses off
            // screen.
            enabled = true;
        }

        private void OnBecameInvisible()
        {
            enabled = false;
        }

        /// <summary>
        /// Copies colors into the buffer, so colors must hold at least as many entries as it. Does
        /// nothing before the buffer is built.
        /// </summary>
        public void ResetColors(Color32[] colors)
        {
            if (ownColors == null)
            {
                return;
            }
            for (var i = 0; i < ownColors.Length; i++)
            {
                ownColors[i] = colors[i];
            }
            needsTextureUpdate = true;
        }

        public Color32[] GetColors()
        {
            if (ownColors == null)
            {
                // Builds the buffer on demand when called before the first Update.
                UpdateSprite();
            }
            // Returns a copy, so later painting does not change the caller's array.
            var colors = new Color32[ownColors.Length];
            for (var i = 0; i < ownColors.Length; i++)
            {
                colors[i] = ownColors[i];
            }
            return colors;
        }
        
        [SerializeField]
        private static Sprite[] bloodStains = null;
        

        public void PaintBlood(Vector2 position)
        {
            // Uses a random loaded blood stain sprite, limited to pixels where the original sprite
            // is visible.
            PaintSprite(Utils.RandomItem(bloodStains), position, 0f, true);
        }

        public void PaintLayingSprite(Sprite sprite, Vector2 position, float rotation)
        {
            // Laying sprites may land only in the margin rows above the sprite.
            PaintSprite(sprite, position, rotation, false);
        }

        private void PaintSprite(Sprite sprite, Vector2 position, float rotation, bool inside)
        {
            var pivot = (Vector2)transform.position;
            var eulerAngle = transform.rotation.eulerAngles.z * Mathf.Deg2Rad;

            // The position is rotated by minus the object's z angle into unrotated object space,
            // then shifted by half the buffer width and minus half its height.
            var tmp = position - pivot;
            var rp = Vector2.zero;
            Action<int, int, int, int> putPixelMethod;
            var s = Mathf.Sin(-eulerAngle);
            var c = Mathf.Cos(-eulerAngle);
            rp.x = tmp.x * c - tmp.y * s + width * .5f;
            rp.y = tmp.y * c + tmp.x * s - height * .5f;

            if (inside)
            {
                putPixelMethod = PutPixelInside;
            }
            else
            {
                putPixelMethod = PutPixelOutside;
            }
            Utils.DrawSpriteAlgorithm(height, sprite, sprite.GetColors32(), rp, rotation, putPixelMethod);
        }

        private void PutPixelInside(int x, int y, int tx, int ty)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
            {
                return;
            }

            var color = Utils.EncodePosition(tx, ty);
            var index = x + y * width;

            // Paint only covers pixels where the original sprite has nonzero alpha; the index
            // check keeps reads within ownSpriteColors.
            if (index >= 0 && index < ownSpriteColors.Length)
            {
                if (ownSpriteColors[index].a > 0)
                {
                    ownColors[index] = color;
                    needsTextureUpdate = true;
                }
            }
        }

        private void PutPixelOutside(int x, int y, int tx, int ty)
        {
            // Accepts only rows from height - topPaintableMargin up; height 36 with margin 4
            // allows rows 32 to 35.
            if (x < 0 || y < 0 || x >= width || y < height - topPaintableMargin || y >= height)
            {
                return;
            }
            
            var color = Utils.EncodePosition(tx, ty);
            var index = x + y * width;

            ownColors[index] = color;
            needsTextureUpdate = true;
        }

        public void Invalidate()
        {
            needsSpriteUpdate = true;
        }

        void Awake()
        {
            Utils.LoadLevelTextures(ref mainTex);
            meshRenderer = GetComponent<MeshRenderer>();
            if (bloodStains == null)
            {
                // Loaded once for all instances: sprites under Textures/LevelTextures whose names
                // start with BloodStain.
                bloodStains = Utils.LoadResourcesFiltered<Sprite>("Textures/LevelTextures", "^BloodStain");
            }
        }

        private float textureUpdateFPS = 30;

        void Start()
        {
            needsSpriteUpdate = true;
            // Uploads are polled every 1/30 s, starting after the same delay, so many paints
            // between ticks cost a single upload.
            InvokeRepeating("UpdateTexture", 1f/textureUpdateFPS, 1f/textureUpdateFPS);
        }

        private int width;
        private int height;
        void Update()
        {
            if (needsSpriteUpdate)
            {
                UpdateSprite();
                needsSpriteUpdate = false;
            }
        }

        void UpdateTexture()
        {
            if (needsTextureUpdate)
            {
                ownTexture.SetPixels32(ownColors);
                ownTexture.Apply();
                needsTextureUpdate = false;
            }
        }

        void OnDestroy()
        {
            Destroy(ownTexture);
            // Reading material gives this renderer its own material instance, so it is destroyed
            // here along with the texture.
            Destroy(meshRenderer.material);
        }

        void UpdateSprite()
        {
            meshRenderer.material.SetTexture("_MainTex", mainTex);

            var rect = originalSprite.textureRect;
            var ox = (int) rect.x;
            var oy = (int) rect.y;
            var w = (int) Mathf.Min(rect.width, maxWidth);
            // Height includes the margin rows: a 32x32 sprite with margin 4 gives a 32x36 buffer.
            var h = (int) Mathf.Min(rect.height, maxHeight) + topPaintableMargin;

            var count = w * h;
            width = w;
            height = h;

            ownColors = new Color32[count];
            ownSpriteColors = originalSprite.GetColors32();

            for (var x = 0; x < w; x++)
            {
                for (var y = 0; y < h; y++)
                {
                    // Sprite rows encode their own position in the source texture, offset by the
                    // rect origin; margin rows start opaque black.
                    if (y < h - topPaintableMargin)
                    {
                        ownColors[x + w * y] = Utils.EncodePosition(x + ox, y + oy);
                    }
                    else
                    {
                        ownColors[x + w * y] = new Color32(0, 0, 0, 255);
                    }
                }
            }

            if (ownTexture != null)
            {
                // The old texture is destroyed before it is replaced, so each rebuild leaves only
                // one texture.
                Destroy(ownTexture);
            }
            // With point filtering, sampled pixels are not blended with their neighbors, so
            // encoded values stay intact.
            ownTexture = new Texture2D(w, h, TextureFormat.ARGB32, false) {filterMode = FilterMode.Point};
            ownTexture.SetPixels32(ownColors);
            // The upload happens on the next UpdateTexture tick.
            needsTextureUpdate = true;

            meshRenderer.material.SetTexture("_AppearanceTex", ownTexture);
            meshRenderer.material.SetColor("_Tint", tint);
        }
    }
}
