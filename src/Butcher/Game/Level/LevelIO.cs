/*
 * Saves and loads a level as one binary stream in a fixed section order: header, tile map bytes,
 * foreground and background chunks, lights, waypoints, spawners, parallax, then the gate, first
 * and palette fields. Saving writes the current editorVersion, while loading accepts versions 6 to
 * 13 and gives defaults to fields that older versions lack. The reader, writer and the counts read
 * from the header are held in static fields, so the header must be read before the sections whose
 * loops those counts drive. Level files live under Levels/ with a .blv extension and are
 * gzip-compressed, while temporary levels use an uncompressed MemoryStream.
 */
#region

using System.IO;
using Butcher.Game.AI;
using Butcher.Game.Environment;
using Butcher.Game.Objects;
using ICSharpCode.SharpZipLib.GZip;
using tk2dRuntime.TileMap;
using UnityEngine;
using UnityShared.Common;
using UnityShared.IO;

#endregion

namespace Butcher.Game.Level
{
    public static class LevelIO
    {
        /// <summary>
        /// Relative folder prefixed to every level name before it is turned into an absolute path.
        /// </summary>
        private const string levelPath = "Levels/";

        private static GameObject[] levelLights;
        private static BinaryWriter writer;
        private static BinaryReader reader;
        /// <summary>
        /// Set by LoadHeader and checked by later load steps to choose between old and new layouts.
        /// </summary>
        private static uint readVersion;
        private static int readSpawnCount;
        private static int readLightCount;
        private static int readWaypointGroupCount;
        /// <summary>
        /// Captured once per save so the spawner count in the header matches the spawners written
        /// later.
        /// </summary>
        private static Spawner[] savedSpawners;

        /// <summary>
        /// Empty means no named level is loaded, as after Reset, LoadDefaultLevel or a temporary
        /// load.
        /// </summary>
        private static string levelName = string.Empty;
        private static uint editorVersion = 13;
        private static string signature = "BLV";

        public static string LevelName
        {
            get { return levelName; }
        }

        public static void Reset()
        {
            levelName = string.Empty;
        }

        /// <summary>
        /// Seeking to the start is needed because SaveTempLevel returns the stream with its
        /// position at the end of the written data.
        /// </summary>
        public static void LoadTempLevel(MemoryStream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            LevelManager.Instance.PrepareForLoad();
            LoadLevelFromStream(stream);
            FinalizeLoad();
            LevelManager.Instance.InitStaticSpawns();
        }

        /// <summary>
        /// The stream is left open and uncompressed, ready to be handed to LoadTempLevel.
        /// </summary>
        public static MemoryStream SaveTempLevel()
        {
            var stream = new MemoryStream();
            SaveLevelToStream(stream);
            return stream;
        }

        public static bool LevelExists(string name)
        {
            // Only the .blv file is checked, which is the extension LoadLevelData and SaveLevel
            // use.
            return System.IO.File.Exists(Utils.GetAbsoluteGamePath(levelPath + name + ".blv"));
        }

        public static void LoadLevel(string name)
        {
            GameManager.BeginBeforeGameFix();
            LevelManager.Instance.PrepareForLoad();
            // The name is stored only after LoadLevelData returns, so a load that throws keeps the
            // previous name.
            LoadLevelData(Utils.GetAbsoluteGamePath(levelPath + name));
            levelName = name;
            LevelManager.Instance.InitStaticSpawns();
        }

        public static void SaveLevel(string name)
        {
            var levelFullFilename = Utils.GetAbsoluteGamePath(levelPath + name);
            // The backup is taken before SaveLevel truncates the existing file.
            DoBackup(name, levelFullFilename + ".blv");
            levelName = name;
            SaveLevel(levelFullFilename, CompressionMode.GZIP_FAST);
        }

        private static void DoBackup(string name, string fullFilename)
        {
            if (System.IO.File.Exists(fullFilename))
            {
                // One backup per level name is kept; the copy overwrites any earlier .bak of the
                // same name.
                string bakupPath = Utils.GetConfigPath("LevelsBackup/");
                string fullBackupFilename = bakupPath + name;
                if (!Directory.Exists(bakupPath)) Directory.CreateDirectory(bakupPath);
                System.IO.File.Copy(fullFilename, fullBackupFilename + ".bak", true);
            }
        }

        public static void LoadDefaultLevel()
        {
            // The path steps out of Levels/, and the name is cleared afterwards so the default
            // level is not treated as a named level.
            LoadLevel("../empty_level");
            levelName = string.Empty;
        }

        private static void LoadLevelData(string path, CompressionMode mode = CompressionMode.GZIP_FAST)
        {
            byte[] data = ResourcesExt.LoadBin(path + ".blv");
            using (Stream stream = new MemoryStream(data))
            {
                if (mode == CompressionMode.GZIP_FAST)
                {
                    // Only the in-memory copy of the file is decompressed.
                    Stream gzipStream = new GZipInputStream(stream);
                    LoadLevelFromStream(gzipStream);
                }
                else
                {
                    LoadLevelFromStream(stream);
                }
            }
            // Runs after the stream is disposed, so objects get OnLoadLevel only once all sections
            // are in place.
            FinalizeLoad();
        }

        private static void LoadLevelFromStream(Stream stream)
        {
            // Kept in a static field so each Load* helper reads from the same position.
            reader = new BinaryReader(stream);
            LoadHeader();
            LoadTileMapBytes();
            LevelManager.Instance.Foreground.LoadAllChunks(reader);
            LevelManager.Instance.Background.LoadAllChunks(reader);
            // Called after both chunk layers are loaded, so layers are refreshed against the new
            // data.
            LevelManager.Instance.RefreshLayers();
            LoadLights();
            LoadWaypoints();
            LoadSpawners();
            LoadParallax();

            // Each trailing field is gated by the version that added it; a version 9 file reads
            // isGate but gets isFirst false and palette 0.
            if (readVersion >= 8) LevelManager.Instance.isGate = reader.ReadBoolean();
            else LevelManager.Instance.isGate = false;

            if (readVersion >= 10) LevelManager.Instance.isFirst = reader.ReadBoolean();
            else LevelManager.Instance.isFirst = false;

            if (readVersion >= 12)
            {
                int p = LevelManager.Instance.palette = reader.ReadInt32();
                GameManager.Instance.SetupPalette(p);
            }
            else
            {
                LevelManager.Instance.palette = 0;
                GameManager.Instance.SetupPalette(0);
            }
        }

        private static void FinalizeLoad()
        {
            // Unloads assets the previous level no longer references, then collects, before the
            // load is announced.
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            Utils.SendMessageToAll("OnLoadLevel", null);
        }

        private static void SaveLevel(string path, CompressionMode mode = CompressionMode.GZIP_FAST)
        {
            using (var stream = CreateFileWithCompression(path + ".blv", mode))
            {
                SaveLevelToStream(stream);
            }
        }

        private static void SaveLevelToStream(Stream stream)
        {
            // The same light snapshot feeds both the header count and SaveLights, so the two
            // agree.
            levelLights = GameObject.FindGameObjectsWithTag("LevelLight");
            writer = new BinaryWriter(stream);

            savedSpawners = LevelManager.Instance.Spawners;

            // The order here must match LoadLevelFromStream exactly, since sections carry no
            // markers.
            SaveHeader();
            SaveTileMapBytes();
            LevelManager.Instance.Foreground.SaveAllChunks(writer);
            LevelManager.Instance.Background.SaveAllChunks(writer);
            SaveLights();
            SaveWaypoints();
            SaveSpawners();
            SaveParallax();

            writer.Write(LevelManager.Instance.isGate);
            writer.Write(LevelManager.Instance.isFirst);
            writer.Write(LevelManager.Instance.palette);
        }

        private static Stream CreateFileWithCompression(string path, CompressionMode compressionMode)
        {
            // FileMode.Create truncates an existing file, so a failed save can leave a partial
            // level behind.
            Stream result = new FileStream(path, FileMode.Create);
            if (compressionMode == CompressionMode.GZIP_FAST)
            {
                var gzipStream = new GZipOutputStream(result);
                // Level 1 trades file size for speed; disposing the returned stream in SaveLevel
                // finishes the gzip data.
                gzipStream.SetLevel(1); //fastest
                return gzipStream;
            }
            return result;
        }

        private static void SaveHeader()
        {
            // Written as raw chars, not a length-prefixed string, so LoadHeader reads exactly
            // signature.Length chars back.
            writer.Write(signature.ToCharArray(), 0, signature.Length);
            writer.Write(editorVersion);
            // Empty strings fill fixed slots; LoadHeader reads and discards the same four.
            writer.Write(string.Empty);
            writer.Write(savedSpawners.Length);
            writer.Write(WaypointManager.Current.GroupCount);
            // Counts only tagged objects that carry a Light2D, the same filter SaveLights uses.
            writer.Write(System.Array.FindAll(levelLights, light => light.GetComponent<Light2D>() != null).Length);

            writer.Write(string.Empty);
            writer.Write(string.Empty);
            writer.Write(string.Empty);
        }

        private static void LoadHeader()
        {
            var readSignature = new char[signature.Length];
            reader.Read(readSignature, 0, signature.Length);
            if (new string(readSignature).CompareTo(signature) != 0)
                throw new UnityException("Wrong signature!");

            readVersion = reader.ReadUInt32();
            // Files from any editor version above 13 are rejected, as are those below 6.
            if (readVersion < 6 || readVersion > 13)
                throw new UnityException("Unsupported editor version!");

            reader.ReadString();
            readSpawnCount = reader.ReadInt32();
            // Read in the order SaveHeader wrote them: spawners, waypoint groups, lights.
            readWaypointGroupCount = reader.ReadInt32();
            readLightCount = reader.ReadInt32();

            reader.ReadString();
            reader.ReadString();
            reader.ReadString();
        }

        private static void SaveTileMapBytes()
        {
            tk2dTileMap tileMap = LevelManager.Instance.TileMap;
            int w = tileMap.width, h = tileMap.height, layerCount = tileMap.Layers.Length;
            // Layout is x + y * width + layer * width * height; with width 4 and height 3, tile
            // (1, 2) in layer 1 sits at 1 + 8 + 12 = 21.
            int layerSize = w * h;

            byte[] data = new byte[layerSize * layerCount];
            for (int k = 0; k < layerCount; k++)
            {
                for (int i = 0; i < w; i++)
                {
                    for (int j = 0; j < h; j++)
                    {
                        // Each tile value is cut to one byte; a tile of -1 is stored as 255.
                        data[i + j * w + k * layerSize] = (byte) tileMap.GetTile(i, j, k);
                    }
                }
            }
            writer.Write(data);
        }

        private static void LoadTileMapBytes()
        {
            tk2dTileMap tileMap = LevelManager.Instance.TileMap;
            int w, h, yOffset;
            // Dimensions come from the current tile map, not the file, so the file must match its
            // width, height and layer count.
            SetupVersionDimensions(tileMap, out w, out h, out yOffset);
            int layerCount = tileMap.Layers.Length;
            int layerSize = w * h;
            byte[] data = reader.ReadBytes(layerSize * layerCount);
            for (int k = 0; k < layerCount; k++)
            {
                for (int i = 0; i < h; i++)
                {
                    for (int j = 0; j < w; j++)
                    {
                        // The sbyte cast restores negatives, turning 255 back into -1; stored
                        // values above 127 therefore come back negative.
                        int t = (sbyte) data[j + i * w + k * layerSize];
                        // Only changed tiles are set, and the map is rebuilt once after all
                        // layers.
                        if (tileMap.GetTile(j, i + yOffset, k) != t)
                        {
                            tileMap.SetTile(j, i + yOffset, k, t);
                        }
                    }
                }
            }
            tileMap.Build();
        }

        /// <summary>
        /// Gives the current map size and no vertical shift for every file version.
        /// </summary>
        private static void SetupVersionDimensions(tk2dTileMap tileMap, out int w, out int h, out int yOffset)
        {
            w = tileMap.width;
            h = tileMap.height;
            yOffset = 0;
        }

        private static void SaveLights()
        {
            // Only the RGB of the ambient colour is written; alpha is not stored.
            writer.Write(LevelManager.Instance.ambientLight.r);
            writer.Write(LevelManager.Instance.ambientLight.g);
            writer.Write(LevelManager.Instance.ambientLight.b);
            for (int i = 0; i < levelLights.Length; i++)
            {
                var light2D = levelLights[i].GetComponent<Light2D>();
                if (light2D != null)
                {
                    writer.Write(light2D.name);
                    writer.Write(light2D.Intensity);
                    writer.Write(light2D.transform.position.x);
                    writer.Write(light2D.transform.position.y);
                    writer.Write(light2D.CastShadows);
                    writer.Write(light2D.Width);
                    writer.Write(light2D.Color.r);
                    writer.Write(light2D.Color.g);
                    writer.Write(light2D.Color.b);
                    // A placeholder flag that LoadLights reads and discards.
                    writer.Write(false);
                }
            }
        }

        private static void LoadLights()
        {
            // Existing level lights are removed first so loading does not add to them.
            Utils.DeleteAll(GameObject.FindGameObjectsWithTag("LevelLight"));
            LevelManager.Instance.ambientLight.r = reader.ReadSingle();
            LevelManager.Instance.ambientLight.g = reader.ReadSingle();
            LevelManager.Instance.ambientLight.b = reader.ReadSingle();
            LevelManager.Instance.UpdateAmbient();

            for (int i = 0; i < readLightCount; i++)
            {
                var light2D = LevelManager.Instance.CreateEmptyLight();
                light2D.name = reader.ReadString();
                light2D.Intensity = reader.ReadSingle();
                light2D.transform.position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), 0);
                light2D.CastShadows = reader.ReadBoolean();
                // Only width is stored, so loaded lights are square.
                light2D.Width = light2D.Height = reader.ReadSingle();
                light2D.Color = new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                reader.ReadBoolean();
            }
        }

        private static void SaveWaypoints()
        {
            WaypointManager current = WaypointManager.Current;
            for (int i = 0; i < current.GroupCount; i++)
            {
                // The group index is cast straight to GroupType, so groups are written in enum
                // order.
                WaypointGroup group = current.GetGroup((WaypointManager.GroupType)i);
                group.Save(writer);
            }
        }

        private static void LoadWaypoints()
        {
            WaypointManager current = WaypointManager.Current;
            // Files before version 7 go through 3 groups; newer files use the current group count.
            int maxGroups = GetMaxGroups(current);
            for (int i = 0; i < maxGroups; i++)
            {
                WaypointGroup group = current.GetGroup((WaypointManager.GroupType)i);
                // Groups beyond the file's count are cleared; with 2 saved groups and 4 current
                // ones, groups 0 and 1 load and 2 and 3 empty.
                if (i < readWaypointGroupCount)
                {
                    group.Load(reader);
                }
                else
                {
                    group.RemoveAllWaypoints();
                }
            }
        }

        /// <summary>
        /// Clears groups up to the same limit LoadWaypoints uses, which depends on the last version
        /// read.
        /// </summary>
        private static void RemoveWaypoints()
        {
            WaypointManager current = WaypointManager.Current;
            int maxGroups = GetMaxGroups(current);
            for (int i = 0; i < maxGroups; i++)
            {
                WaypointGroup group = current.GetGroup((WaypointManager.GroupType)i);
                group.RemoveAllWaypoints();
            }
        }

        private static int GetMaxGroups(WaypointManager current)
        {
            return readVersion >= 7 ? current.GroupCount : 3;
        }

        private static void SaveSpawners()
        {
            for (int i = 0; i < savedSpawners.Length; i++)
            {
                savedSpawners[i].Save(writer);
            }
        }

        private static void LoadSpawners()
        {
            LevelManager current = LevelManager.Instance;
            // Old spawners are removed before readSpawnCount new ones are added and filled from
            // the stream.
            current.RemoveAllSpawners();
            for (int i = 0; i < readSpawnCount; i++)
            {
                var spawner = current.AddNewSpawner();
                spawner.Load(reader);
            }
        }

        private static void LoadParallax()
        {
            LevelManager current = LevelManager.Instance;
            LoadSingleParallax(current.parallax1);
            LoadSingleParallax(current.parallax2);
            // Sky colour follows both parallax layers, then a placeholder flag is skipped.
            current.SkyColor = new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            reader.ReadBoolean();
        }

        private static void LoadSingleParallax(Parallax p)
        {
            p.gameObject.SetActive(reader.ReadBoolean());
            p.ClearTextures();
            p.DisableRotation();
            // Up to version 10 a layer holds one texture name and a fixed 0.1 delay; later
            // versions store a count, names and a delay.
            if (readVersion <= 10)
            {
                p.AddTexture(reader.ReadString());
                p.AnimationDelay = 0.1f;
            }
            else
            {
                int texturesCount = reader.ReadInt32();
                for (int i = 0; i < texturesCount; i++)
                {
                    p.AddTexture(reader.ReadString());
                }
                p.AnimationDelay = reader.ReadSingle();
            }
            // Textures are applied before offset and movement are set.
            p.ApplyTextureChanges();
            p.Offset = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            p.MovementMultiplier = reader.ReadSingle();
            p.RepeatY = reader.ReadBoolean();
            // Discards the placeholder flag written last by SaveSingleParallax.
            reader.ReadBoolean();
        }

        private static void SaveParallax()
        {
            LevelManager current = LevelManager.Instance;
            SaveSingleParallax(current.parallax1);
            SaveSingleParallax(current.parallax2);
            writer.Write(current.SkyColor.r);
            writer.Write(current.SkyColor.g);
            writer.Write(current.SkyColor.b);
            writer.Write(false);
        }

        private static void SaveSingleParallax(Parallax p)
        {
            // Always writes the multi-texture layout, which LoadSingleParallax reads for versions
            // above 10.
            writer.Write(p.gameObject.activeSelf);
            int texCount = p.TexturesCount;
            writer.Write(texCount);
            for (int i = 0; i < texCount; i++)
            {
                writer.Write(p.GetTextureName(i));
            }
            writer.Write(p.AnimationDelay);
            writer.Write(p.Offset.x);
            writer.Write(p.Offset.y);
            writer.Write(p.MovementMultiplier);
            writer.Write(p.RepeatY);
            writer.Write(false);
        }

        /// <summary>
        /// NO_COMPRESSION writes or reads the plain stream; GZIP_FAST wraps it in gzip.
        /// </summary>
        public enum CompressionMode
        {
            NO_COMPRESSION,
            GZIP_FAST
        }
    }
}
