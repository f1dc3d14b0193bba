/*
 * Renders the game at a fixed low resolution and scales it up by a whole-number factor, centred on
 * the real screen. gameCamera draws into the pixelation texture. OnPreRender re-measures the
 * screen and passes that texture through the lookup material (palette and contrast) into output.
 * OnPostRender then draws output into the centred rect, optionally through the CRT material, and
 * draws the cursor on top. The scale and letterbox values computed in PreparePixelOutput are
 * shared by the mouse and coordinate conversions, which also add or remove SideScroller's offset.
 * The last instance to Awake is exposed as Instance, which DoomEffect reads.
 */
using System.Collections.Generic;
using Butcher.Game.UI;
using Butcher.Game;
using UnityEngine;
using UnityShared.Input;

namespace Butcher.CameraUtils {
    public class Pixelation : MonoBehaviour {
        /// <summary>
        /// Set in Awake, so the most recently awakened instance is the one Instance returns.
        /// </summary>
        static Pixelation currentPixelation;
        [SerializeField] Camera gameCamera;
        [SerializeField] Material lookupMaterial;
        [SerializeField] Material crtMaterial;
        DoomEffect doomEffect;
        [SerializeField] GameObject neutralLight;
        [SerializeField] GameObject shadowCamera;
        [SerializeField] Camera gameViewCamera;
        [SerializeField] HUD[] hudsPrefab;

        [HideInInspector] public HUD[] huds;
        public int pixelWidth = 320;
        public int pixelHeight = 180;
        public Vector2 cursorPosition;
        public bool useCustomCursorPosition;
        float ratio;
        int cameraHeightInPixels = 90;

        /// <summary>
        /// pixelation is what gameCamera renders into, with a 24-bit depth buffer; output holds the
        /// lookup-material result that is actually shown. Both use point filtering so upscaling
        /// keeps hard pixel edges.
        /// </summary>
        RenderTexture pixelation;
        RenderTexture output;
        /// <summary>
        /// Recomputed by PreparePixelOutput: scaledWidth/scaledHeight are the upscaled image size
        /// and mouseScaleX/mouseScaleY the screen-to-pixel factors.
        /// </summary>
        int scaledWidth;
        int scaledHeight;
        int scale;
        float mouseScaleX;
        float mouseScaleY;
        int screenWidth;
        int screenHeight;
        int halfScreenWidth;
        int halfScreenHeight;
        /// <summary>
        /// Centred destination rect in top-left-origin screen pixels, used by OnPostRender.
        /// </summary>
        Rect screen;
        public static Pixelation Instance {
            get {
                return currentPixelation;
            }
        }
        /// <summary>
        /// Inverted relative to the object: setting true deactivates neutralLight, and reading
        /// returns true while it is inactive.
        /// </summary>
        public bool LightEnabled {
            set {
                neutralLight.SetActive(value == false);
            }
            get {
                return neutralLight.activeSelf == false;
            }
        }
        /// <summary>
        /// The raw low-res render, before the lookup material is applied.
        /// </summary>
        public RenderTexture Texture { get { return pixelation; } }
        public int Scale { get { return scale; } }

        /// <summary>
        /// Mouse position in whole low-res pixels measured from the screen centre, shifted by
        /// SideScroller's offset.
        /// </summary>
        public Vector2 GameLocalMousePosition {
            get
            {
                return GetWorldTransformed(GameInput.mousePosition) + SideScroller.Instance.offset;
            }
        }
        public Vector2 GameLocalMousePositionLessLag
        {
            get {
                return GetWorldTransformed(GameInput.mousePosition) + SideScroller.Instance.offset;
            }
        }
        /// <summary>
        /// Uses the raw Input mouse position instead of GameInput and adds the game camera's world
        /// position, giving a world coordinate.
        /// </summary>
        public Vector2 EditorCursorPosition {
            get {
                return GetWorldPosition(GetWorldTransformed(Input.mousePosition)) + SideScroller.Instance.offset;
            }
        }
        /// <summary>
        /// A depth 1.5 units along z from the game camera.
        /// </summary>
        public float SelfLitZ {
            get {
                return gameCamera.transform.position.z + 1.5f;
            }
        }
        public Camera GameViewCamera { get { return gameViewCamera; } }
        public Camera ShadowMapCamera { get { return shadowCamera.GetComponent<Camera>(); } }

        Vector2 GetWorldPosition(Vector2 input) => (Vector2)gameCamera.transform.position + input;
        /// <summary>
        /// Scales a screen-space movement into low-res pixels without the centre shift or flooring.
        /// </summary>
        public Vector2 GetDeltaTransformed(Vector2 delta) => new Vector2(delta.x * mouseScaleX, delta.y * mouseScaleY);
        /// <summary>
        /// Measures from the screen centre, then converts to low-res pixels and floors. On
        /// 1920×1080 at scale 6, mouse (966, 540) gives ((966−960)/6, 0) = (1, 0), and (959, 540)
        /// gives floor(−1/6) = −1.
        /// </summary>
        Vector2 GetWorldTransformed(Vector2 vec) => new Vector2(Mathf.Floor((vec.x - halfScreenWidth) * mouseScaleX), Mathf.Floor((vec.y - halfScreenHeight) * mouseScaleY));
        public Material LutMaterial { get { return lookupMaterial; } }

        /// <summary>
        /// Maps a game-world point to a real-screen position with a top-left origin. The offset
        /// that mouse conversions add is removed first, and WorldToScreenPoint yields coordinates
        /// inside the pixelWidth×pixelHeight target. The result is then flipped, scaled up and
        /// shifted by the letterbox margin.
        /// </summary>
        public Vector2 GameWorldToScreen(Vector2 world)
        {
            world -= SideScroller.Instance.offset;

            Vector2 screen = gameCamera.WorldToScreenPoint(world);
            screen.x *= (float)scaledWidth / pixelWidth;
            // Flip y so 0 is the top row, matching the top-left pixel matrix used when drawing.
            screen.y = pixelHeight - screen.y;
            screen.y *= (float)scaledHeight / pixelHeight;
            screen.x += (screenWidth - scaledWidth) * 0.5f;
            screen.y += (screenHeight - scaledHeight) * 0.5f;
            return screen;
        }
        /// <summary>
        /// Inverse of the scaling step: removes the letterbox margin and divides by the integer
        /// scale; y is left as given, with no flip.
        /// </summary>
        public Vector2 MenuScreenToPixelScreen(Vector2 screen)
        {
            screen.x -= (screenWidth - scaledWidth) * 0.5f;
            screen.y -= (screenHeight - scaledHeight) * 0.5f;
            screen /= scale;
            return screen;
        }
        void Awake() {
            currentPixelation = this;
            // Copies the materials so the property calls here and in SetPalette/SetContrast change
            // only this instance; OnDestroy destroys the copies.
            lookupMaterial = new Material(lookupMaterial);
            crtMaterial = new Material(crtMaterial);
            ratio = (float)pixelWidth / pixelHeight;
            pixelation = new RenderTexture(pixelWidth, pixelHeight, 24);
            pixelation.filterMode = FilterMode.Point;
            output = new RenderTexture(pixelWidth, pixelHeight, 0);
            output.filterMode = FilterMode.Point;

            // Orthographic size is half the view height, so 180 pixels tall gives 90 and one world
            // unit maps to one pixel.
            cameraHeightInPixels = pixelHeight / 2;
            GetComponent<Camera>().orthographicSize = cameraHeightInPixels;
            gameCamera.orthographicSize = cameraHeightInPixels;
            gameCamera.GetComponent<Camera>().enabled = true;

            gameCamera.targetTexture = pixelation;
            gameCamera.pixelRect = new Rect(0, 0, pixelWidth, pixelHeight);
            doomEffect = gameCamera.GetComponent<DoomEffect>();
            crtMaterial.SetFloat("_Width", pixelWidth);
            crtMaterial.SetFloat("_Height", pixelHeight);
            // scale starts at 0, so this first call sends OnRenderScreenChange whenever it finds a
            // nonzero scale.
            PreparePixelOutput();
            PrepareHUD();
        }
        private void OnDestroy()
        {
            Destroy(lookupMaterial);
            Destroy(crtMaterial);
            Destroy(pixelation);
            Destroy(output);
        }
        void PrepareHUD()
        {
            List<HUD> huds = new List<HUD>();
            for (int i = 0; i < hudsPrefab.Length; i++) {
                HUD hud = Instantiate(hudsPrefab[i]);
                hud.transform.SetParent(gameCamera.transform);
                // Places each HUD one unit along world z from the camera it is parented to.
                hud.transform.position = gameCamera.transform.position + Vector3.forward;
                huds.Add(hud);
            }
            HUD.HideAll();
            this.huds = huds.ToArray();
        }
        void PreparePixelOutput() {
            int oldScale = scale;
            scale = 1;
            screenWidth = Screen.width;
            screenHeight = Screen.height;
            halfScreenWidth = screenWidth / 2;
            halfScreenHeight = screenHeight / 2;

            // When the screen is narrower than the pixel ratio it fits by width, otherwise by
            // height; integer division keeps whole scales. 1280×1024 (1.25 < 1.78) gives 1280/320
            // = 4, a 1280×720 image with 152-pixel bars above and below. 1920×1080 is not narrower
            // and gives 1080/180 = 6.
            if ((float)screenWidth / screenHeight < ratio) {
                scale = GetMaxPixelWidthScale();
            }
            else {
                scale = GetMaxPixelHeightScale();
            }

            scaledWidth = pixelWidth * scale;
            scaledHeight = pixelHeight * scale;
            screen = new Rect((Screen.width - scaledWidth) / 2, (Screen.height - scaledHeight) / 2, scaledWidth, scaledHeight);

            // Equals 1/scale; at scale 6 one screen pixel is 1/6 of a low-res pixel.
            mouseScaleX = 1f / scaledWidth * pixelWidth;
            mouseScaleY = 1f / scaledHeight * pixelHeight;

            // Notifies this object and its ancestors only when the integer scale changes, not on
            // every resize.
            if (oldScale != scale) SendMessageUpwards("OnRenderScreenChange", scale, SendMessageOptions.DontRequireReceiver);
        }
        int GetMaxPixelWidthScale() {
            return Screen.width / pixelWidth;
        }
        int GetMaxPixelHeightScale() {
            return Screen.height / pixelHeight;
        }

        public void SetPalette(Texture palette)
        {
            lookupMaterial.SetTexture("_LookupTex", palette);
        }
        public void SetContrast(float f)
        {
            // Stored with 0.5 added, so SetContrast(0) sends 0.5 to the shader.
            lookupMaterial.SetFloat("_Contrast", f + 0.5f);
        }
        public void RunDoomEffect()
        {
            // Hands the live pixelation texture to DoomEffect, which copies it on its next
            // rendered frame.
            doomEffect.Run(pixelation);
        }
        public void OnPreRender()
        {
            // Resolution changes are detected here each frame, keeping the cached halves, rect and
            // scale current before anything is drawn.
            if (screenWidth != Screen.width || screenHeight != Screen.height) {
                PreparePixelOutput();
            }
            // Applies the lookup material every frame, so palette and contrast changes show on the
            // next render.
            Graphics.Blit(pixelation, output, lookupMaterial);
        }
        public void OnPostRender()
        {
            GL.PushMatrix();
            // Origin top-left with y down, which is why the hardware mouse y is flipped below
            // while a custom cursorPosition is used as given.
            GL.LoadPixelMatrix(0, Screen.width, Screen.height, 0);
            if (Config.crtEffect.Value) {
                Graphics.DrawTexture(screen, output, crtMaterial);
            }
            else {
                Graphics.DrawTexture(screen, output);
            }
            Vector2 cursorPosition;
            if (useCustomCursorPosition) {
                cursorPosition = this.cursorPosition;
            }
            else {
                GameInput.UpdateHardwareCursor();
                cursorPosition = GameInput.mousePosition;
                cursorPosition.y = Screen.height - cursorPosition.y;
            }
            // Drawn after the game image so the cursor is on top, sized by the integer scale.
            CursorManager.DrawCursor(cursorPosition, scale);
            GL.PopMatrix();
        }
    }
}
