/*
 * Plays a timed full-screen effect. Run hands over a render texture, which is copied into the
 * screenshot target on the next rendered frame. The material then draws the live image with
 * _ScreenshotTex and _Random bound, while _Progress climbs over maxEffectFrames updates. _Random
 * is a one-row texture of per-column values, rebuilt on each Run. The component disables itself in
 * Start and after the last frame, so Update and OnRenderImage only run while an effect is playing;
 * Run relies on Start having created the material copy and the random texture.
 */
using Butcher.Core;
using UnityEngine;

namespace Butcher.CameraUtils
{
    public class DoomEffect : MonoBehaviour
    {
        [SerializeField] Material material;
        [SerializeField] int maxEffectFrames = 60;
        private int effectFrames;
        private bool queueRender;
        public RenderTexture queuedTexture;
        public RenderTexture screenshot;
        private Texture2D random;
        private void Start()
        {
            // Works on a copy so per-run property changes leave the shared material untouched;
            // OnDestroy destroys it together with random.
            material = new Material(material);
            // One texel per low-res column, point-filtered so each column keeps its own value.
            random = new Texture2D(Pixelation.Instance.pixelWidth, 1, TextureFormat.ARGB32, false);
            random.filterMode = FilterMode.Point;

            material.SetTexture("_ScreenshotTex", screenshot);
            material.SetTexture("_Random", random);

            // Starts disabled so Update and OnRenderImage do nothing until Run enables the
            // component.
            enabled = false;
        }
        private void OnDestroy()
        {
            Destroy(material);
            Destroy(random);
        }
        private Color32[] GenerateRandom()
        {
            int width = Pixelation.Instance.pixelWidth;
            Color32[] pixels = new Color32[Pixelation.Instance.pixelWidth];
            for (int i = 0; i < pixels.Length; i++) {
                // Per-column value kept in the red channel: an absolute V centred on the middle
                // column, wobbled by the sine term, plus up to 16 of noise, scaled by 255/126. At
                // the middle column the first term is 0, so the absolute part is 20 ± 10 and d
                // falls roughly between 20 and 93.
                float d = 255 * (Mathf.Abs((i - width / 2f) * 0.5f + 20 + 10 * Mathf.Sin((i) / 10f + Mathf.Cos((i) / 2.5f))) + 16 * Random.value) / 126f;
                pixels[i] = new Color32((byte)d, 0, 0, 0);
            }
            return pixels;
        }
        public void Run(RenderTexture cameraOutput)
        {
            // Only the reference is kept here; the copy into screenshot happens in the next
            // OnRenderImage.
            queuedTexture = cameraOutput;

            queueRender = true;
            effectFrames = maxEffectFrames;
            enabled = true;

            random.SetPixels32(GenerateRandom());
            random.Apply();
            material.SetFloat("_Progress", 0);
        }
        private void Update()
        {
            // Progress rises from 0 as effectFrames counts down: with 60 frames, updates report 0,
            // 1/60, … and the last one 59/60, after which the component disables itself.
            material.SetFloat("_Progress", 1f - (float)effectFrames / maxEffectFrames);
            if (--effectFrames == 0) {
                enabled = false;
            }
        }
        private void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            // Runs once per Run call, on the first frame rendered after it.
            if (queueRender) {
                queueRender = false;
                Graphics.Blit(queuedTexture, screenshot);
                queuedTexture = null;
            }
            Graphics.Blit(src, dst, material);
        }
    }
}
