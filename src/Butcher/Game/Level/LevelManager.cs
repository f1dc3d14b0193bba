/*
 * Runs one loaded level as a scene singleton: Awake stores the instance, builds a runtime
 * container for spawned objects and applies the ambient colour. Spawners are created under this
 * object and tracked in a list. Lights live under a serialized container, and name-based lookups
 * search these collections by regex. Play and RunDemo reset the pooled, paint and particle systems
 * before starting a script, while PrepareForRestart and CleanUp tear state down to different
 * depths. SaveLevelToPNG moves the game camera in a grid, renders each step and stitches the
 * results into one 2048x2048 image.
 */
using System;
using UnityEngine;
using Butcher.Core;
using Butcher.CameraUtils;
using Butcher.Game.Particles;
using Butcher.Game.Objects;
using System.Collections.Generic;
using Butcher.Game.Environment;
using System.Text.RegularExpressions;
using UnityShared.Common;

namespace Butcher.Game.Level {
    public class LevelManager : MonoBehaviour {
        private const string scriptPath = "Scripts/";
        /// <summary>
        /// Assigned only in Awake, so Instance is null until this component has woken; a later
        /// Awake replaces it.
        /// </summary>
        private static LevelManager instance;
        private Transform objectsContainer;

        /// <summary>
        /// AddNewSpawner, RemoveSpawner and RemoveAllSpawners keep this list in step with the
        /// spawner objects they create or destroy.
        /// </summary>
        private List<Spawner> spawners = new List<Spawner> ();
        private Dictionary<string,Spawner> spawnersCache = new Dictionary<string, Spawner>();
        public Color ambientLight;
        /// <summary>
        /// Static and loaded lazily on the first AddNewSpawner call, then reused by every later
        /// call.
        /// </summary>
        private static Spawner spawnerPrefab;
        public string levelScript = string.Empty;
        private bool spawnersEditMode;

        [SerializeField]
        private Light2D lightPrefab;
        [SerializeField]
        private tk2dTileMap tileMap;
        [SerializeField]
        private LevelLayer fgLayer;
        [SerializeField]
        private LevelLayer bgLayer;
        [SerializeField]
        public Parallax parallax1;
        [SerializeField]
        public Parallax parallax2;

        [SerializeField]
        private Transform lightsContainer;

        public int palette;
        public bool isGate;
        public bool isFirst;

        /// <summary>
        /// Set by Play and cleared by RunDemo, so Save writes only after a real level start, and
        /// only once per Play.
        /// </summary>
        private bool mustSave;
        
        private bool lightingOn = true;

        /// <summary>
        /// Null until InitializeLayers first runs; later calls keep the first extraction.
        /// </summary>
        private TileSprite[] tileSprites;

        public static string LevelDir = "Levels";

        private LevelManager() { } 

        public static LevelManager Instance {
            get {
                return instance;
            }
        }

        /// <summary>
        /// Returns a copy, so callers can iterate it while spawners are added or removed;
        /// SpawnerList hands out the live list instead.
        /// </summary>
        public Spawner[] Spawners {
            get {
                return spawners.ToArray();
            }
        }

        public List<Spawner> SpawnerList {
            get {
                return spawners;
            }
        }

        public Transform ObjectsContainer {
            get {
                return objectsContainer;
            }
        }

        /// <summary>
        /// Iterates the singleton's spawners, not necessarily this component's, using a snapshot
        /// array.
        /// </summary>
        public void InitStaticSpawns() {
            Spawner[] spawners = Instance.Spawners;
            for (int i = 0, count = spawners.Length; i < count; ++i) {
                spawners[i].InitStatic();
            }
        }

        /// <summary>
        /// Returns the first match in list order, or null when nothing matches.
        /// </summary>
        public Spawner FindSpawner(Regex pattern) {
            Spawner[] allFound = FindAllSpawners(pattern);
            return allFound.Length > 0 ? allFound[0] : null;
        }

        /// <summary>
        /// Matches against GameObject names with Regex.IsMatch, so an unanchored pattern hits
        /// anywhere in the name: "door" matches both "door_1" and "backdoor".
        /// </summary>
        public Spawner[] FindAllSpawners(Regex pattern) {
            List<Spawner> spawners = new List<Spawner>();
            for (int i = 0; i < this.spawners.Count; i++) {
                var sp = this.spawners[i];
                if (pattern.IsMatch(sp.name)) {
                    spawners.Add(sp);
                }
            }

            return spawners.ToArray();
        }

        public Spawn FindSpawn(Regex pattern) {
            Spawn[] allFound = FindAllSpawns(pattern);
            return allFound.Length > 0 ? allFound[0] : null;
        }

        /// <summary>
        /// Only direct children of the objects container are searched, by their names.
        /// </summary>
        public Spawn[] FindAllSpawns(Regex pattern) {
            return FindInContainer<Spawn>(objectsContainer, pattern);
        }

        public Light2D FindLight(Regex pattern) {
            Light2D[] allFound = FindAllLights(pattern);
            return allFound.Length > 0 ? allFound[0] : null;
        }

        public Light2D[] FindAllLights(Regex pattern) {
            return FindInContainer<Light2D>(lightsContainer, pattern);
        }

        public Light2D[] Lights {
            get {
                return GetAllInContainer<Light2D>(lightsContainer);
            }
        }

        /// <summary>
        /// Walks direct children in index order and adds GetComponent's result for each child whose
        /// name matches, so the output follows sibling order.
        /// </summary>
        private T[] FindInContainer<T>(Transform objectsContainer, Regex pattern) where T : UnityEngine.Object {
            int count = objectsContainer.childCount;
            List<T> res = new List<T>();
            for (int i = 0; i < count; i++) {
                Transform tr = objectsContainer.GetChild(i);
                if (pattern.IsMatch(tr.name)) {
                    var comp = tr.GetComponent<T>();
                    res.Add(comp);
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Produces one entry per direct child, in sibling order.
        /// </summary>
        private T[] GetAllInContainer<T>(Transform objectsContainer) where T : UnityEngine.Object {
            int count = objectsContainer.childCount;
            List<T> res = new List<T>();
            for (int i = 0; i < count; i++) {
                Transform tr = objectsContainer.GetChild(i);
                res.Add(tr.GetComponent<T>());
            }
            return res.ToArray();
        }
        
        public void DisableGame() {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Unlike DisableGame, this also runs CleanUp and resets the sky colour to black before
        /// hiding the level.
        /// </summary>
        public void DestroyGame() {
            CleanUp();
            Camera.main.backgroundColor = Color.black;
            gameObject.SetActive(false);
        }

        public void EnableGame() {
            gameObject.SetActive(true);
        }

        public LevelLayer Foreground {
            get { return fgLayer; }
        }

        public LevelLayer Background {
            get { return bgLayer; }
        }

        public tk2dTileMap TileMap {
            get { return tileMap; }
        }

        public TileSprite[] TileSprites {
            get {
                return tileSprites;
            }
        }

        /// <summary>
        /// Reads and writes the main camera's background directly, so DestroyGame's black reset
        /// shows through here.
        /// </summary>
        public Color SkyColor {
            get { return Camera.main.backgroundColor; }
            set { Camera.main.backgroundColor = value; }
        }

        /// <summary>
        /// Acts only on a real change: it toggles every Light2D found in the scene, not just those
        /// under the lights container, then switches the ambient to white when lighting is off.
        /// </summary>
        public bool LightingOn {
            get { return lightingOn; }
            set {
                if (value != lightingOn) {
                    lightingOn = value;
                    if (lightingOn)
                        SetAllLight2DEnabled(true);
                    else
                        SetAllLight2DEnabled(false);

                    UpdateAmbient();
                }
            }
        }

        /// <summary>
        /// Call after changing ambientLight; the field alone does not update RenderSettings.
        /// </summary>
        public void UpdateAmbient() {
            if (lightingOn)
                RenderSettings.ambientLight = ambientLight;
            else
                RenderSettings.ambientLight = Color.white;
        }

        private void SetAllLight2DEnabled(bool enabled) {
            // FindObjectsOfType skips inactive objects, so lights on disabled GameObjects keep
            // their previous enabled state.
            Light2D[] allLights = FindObjectsOfType<Light2D>();
            int i, count = allLights.Length;
            for (i = 0; i < count; i++) {
                allLights[i].enabled = enabled;
            }
        }

        public void SaveLevelToPNG() {
            Pixelation pix = Pixelation.Instance;
            Camera camera = pix.GameViewCamera;

            RenderTexture renderTexture = camera.targetTexture;

            Texture2D screenShot = new Texture2D(2048, 2048, TextureFormat.ARGB32, false);

            RenderTexture temp = RenderTexture.GetTemporary(renderTexture.width, renderTexture.height);

            // Example with a 320x180 render texture: 7 columns and 12 rows; 12*180 = 2160 exceeds
            // 2048, so topHalfHeight is -112.
            int columns = Mathf.CeilToInt((float)screenShot.width / renderTexture.width);
            int rows = Mathf.CeilToInt((float)screenShot.height / renderTexture.height);

            int topHalfHeight = screenShot.height - rows * renderTexture.height;

            Transform camTr = camera.transform;

            Camera shadowCamera = pix.ShadowMapCamera;
            Material lutMaterial = pix.LutMaterial;


            Vector3 origPos = camTr.localPosition;

            // Parallax multipliers are forced to 1 for the capture so those layers move with the
            // camera, and are restored after the loop.
            float mulP1 = parallax1.MovementMultiplier;
            float mulP2 = parallax2.MovementMultiplier;

            parallax1.MovementMultiplier = 1;
            parallax2.MovementMultiplier = 1;
            //setActive(true) does not execute all awake/update things - need to send messages immediately!

            for (int j = 0; j < rows; j++) {
                for (int i = 0; i < columns; i++) {
                    // Tile centres step one render-texture size right per column and down per row,
                    // starting at the world origin.
                    camTr.position = new Vector3(renderTexture.width * (i + 0.5f), -renderTexture.height * (j + 0.5f), camTr.position.z);


                    // No frame passes inside this loop, so LateUpdate is invoked by hand to
                    // reposition the parallax for the new camera spot.
                    if (parallax1.gameObject.activeSelf) parallax1.SendMessage("LateUpdate");
                    if (parallax2.gameObject.activeSelf) parallax2.SendMessage("LateUpdate");

                    shadowCamera.Render();
                    camera.Render();
                    // ReadPixels reads from RenderTexture.active, so the LUT-processed copy in
                    // temp is what ends up in the image.
                    Graphics.Blit(renderTexture, temp, lutMaterial);
                    RenderTexture.active = temp;


                    int gridX = renderTexture.width * i;
                    // Row 0 is written at the top of the texture. With the example numbers, the
                    // last row gets gridY = -112, so yDelta skips its lowest 112 pixels and writes
                    // the remaining 68 at y 0.
                    int gridY = renderTexture.height * (rows - j - 1) + topHalfHeight;

                    //take only a fraction of last half height rectangle
                    int yDelta = Mathf.Min(0, gridY);

                    // The width is clipped at the right edge: column 6 in the example starts at
                    // 1920 and copies only 128 pixels.
                    screenShot.ReadPixels(new Rect(0, -yDelta, Mathf.Min(renderTexture.width, screenShot.width - gridX), renderTexture.height + yDelta), gridX, Mathf.Max(0, gridY));
                    screenShot.Apply();
                }
            }

            parallax1.MovementMultiplier = mulP1;
            parallax2.MovementMultiplier = mulP2;

            RenderTexture.ReleaseTemporary(temp);
            // Restores the local position saved before the loop, undoing the world-space moves
            // made per tile.
            camTr.localPosition = origPos;

            // Written under Levels with the level name, or "unknown" when no name is set.
            System.IO.File.WriteAllBytes(UnityShared.Common.Utils.GetAbsoluteGamePath("Levels/" + (LevelIO.LevelName == string.Empty ? "unknown" : LevelIO.LevelName) + ".png"), screenShot.EncodeToPNG());
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, so the old container briefly coexists with
        /// the new one; lookups already use the new container.
        /// </summary>
        public void PrepareForLoad() {
            Destroy(objectsContainer.gameObject);
            CreateObjectsContainer();
        }

        /// <summary>
        /// Places the light under the lights container at the main camera's x and y with z 0, and
        /// marks it static.
        /// </summary>
        public Light2D CreateEmptyLight() {
            var light = UnityShared.Common.Utils.Create<Light2D>(lightPrefab, lightsContainer);
            light.gameObject.isStatic = true;
            light.transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, 0);
            return light;
        }

        private void Awake() {
            instance = this;
            CreateObjectsContainer();
            UpdateAmbient();
        }

        /// <summary>
        /// Parented to this object's parent rather than to this object, so DisableGame does not
        /// deactivate the spawned objects.
        /// </summary>
        private void CreateObjectsContainer() {
            GameObject inst = new GameObject("ObjectsContainer");
            objectsContainer = inst.transform;
            objectsContainer.parent = transform.parent;
        }

        public void RefreshLayers() {
            fgLayer.RefreshTiles();
            bgLayer.RefreshTiles();
        }

        /// <summary>
        /// Each new spawner is parented here and takes the current edit mode, so it matches
        /// spawners toggled earlier.
        /// </summary>
        public Spawner AddNewSpawner() {
            if (spawnerPrefab == null) {
                spawnerPrefab = Resources.Load<Spawner>("Prefabs/Levels/Spawner");
            }
            var spawner = UnityShared.Common.Utils.Create<Spawner>(spawnerPrefab, transform);
            spawner.gameObject.name = "New spawner";
            spawner.SetEditorMode(spawnersEditMode);
            spawners.Add(spawner);
            return spawner;
        }

        /// <summary>
        /// Spawners not in the list are ignored and not destroyed.
        /// </summary>
        public void RemoveSpawner(Spawner sp) {
            int index = spawners.IndexOf(sp);
            if (index >= 0) {
                spawners.RemoveAt(index);
                Destroy(sp.gameObject);
            }
        }

        /// <summary>
        /// Passes a copy to DeleteAll before the list is cleared.
        /// </summary>
        public void RemoveAllSpawners() {
            UnityShared.Common.Utils.DeleteAll(spawners.ToArray());
            spawners.Clear();
        }

        public void RunDemo() {
            mustSave = false;
            PrepareToPlay();
            ScriptEnvironment.Instance.RunMenuDemoScript();
        }

        /// <summary>
        /// The foreground is built from tile-map layers 0 and 1, and the background from layer 2.
        /// </summary>
        public void InitializeLayers() {
            if (tileSprites == null) {
                tileSprites = TileSprite.ExtractFromTileMap(tileMap);
            }
            fgLayer.PrepareForMap(tileMap, new [] { 0, 1 });
            bgLayer.PrepareForMap(tileMap, new [] { 2 });
        }

        /// <summary>
        /// Records the level as current in the save data before its script starts.
        /// </summary>
        public void Play() {
            SaveGame.saveData.currentLevel = LevelIO.LevelName;
            mustSave = true;
            PrepareToPlay();
            ScriptEnvironment.Instance.FirstRunLevelScript();
        }

        /// <summary>
        /// Unlike CleanUp, this keeps LevelIO state, existing spawns and running scripts.
        /// </summary>
        private void PrepareToPlay() {
            spawnersCache.Clear();
            ObjectPool.DeactivateAll();
            PaintSystem.Current.RemoveAllPaint();
            SharedParticleSystem.ClearAll();
        }

        public void Save() {
            if (mustSave) {
                SaveGame.Save();
                mustSave = false;
            }
        }

        /// <summary>
        /// Re-arms spawners after removing their spawns; paint is not cleared here, unlike
        /// PrepareToPlay.
        /// </summary>
        public void PrepareForRestart() {
            Spawner.RemoveAllSpawns();
            Spawner.RestartAllSpawners();
            spawnersCache.Clear();
            ObjectPool.DeactivateAll();
            SharedParticleSystem.ClearAll();
        }

        /// <summary>
        /// Resets LevelIO first, then clears spawns, pooled objects and paint, stops every script
        /// and clears particles.
        /// </summary>
        public void CleanUp() {
            LevelIO.Reset();
            Spawner.RemoveAllSpawns();
            ObjectPool.DeactivateAll();
            PaintSystem.Current.RemoveAllPaint();

            ScriptEnvironment.Instance.StopAllScripts();
            SharedParticleSystem.ClearAll();
        }

        /// <summary>
        /// Only pushes the mode to spawners when it changes; new spawners pick it up in
        /// AddNewSpawner.
        /// </summary>
        public void SetSpawnersEditMode(bool mode) {
            if (spawnersEditMode != mode) {
                spawnersEditMode = mode;
                foreach (var spawner in spawners) {
                    spawner.SetEditorMode(mode);
                }
            }
        }

        /// <summary>
        /// Holds a Log delegate that forwards strings to Debug.Log.
        /// </summary>
        private class LuaDebug {
            public Action<string> Log = new Action<string>(Debug.Log);
        }
    }
}
