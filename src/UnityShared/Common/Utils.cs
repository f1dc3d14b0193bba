/*
 * Static helpers shared by game code: packing coordinates into colours, drawing sprites pixel by
 * pixel through a caller-supplied callback, physics proximity and line-of-sight queries, spark and
 * gore effects, time and score formatting, reflection over attributed members and fields, and path
 * building under the streaming-assets and persistent-data folders. Every method is static. The
 * shared state is the two relative directory names set by the static constructor, which the path
 * helpers prefix, and a process-wide cache of Resources asset names keyed by folder and type.
 */
namespace UnityShared.Common
{

    using Butcher;
    using Butcher.CameraUtils;
    using Butcher.Core;
    using Butcher.Game;
    using Butcher.Game.Level;
    using Butcher.Game.Particles;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using UnityEngine;
    public class Utils
    {

        /// <summary>
        /// Relative folder names that the game and music path helpers put in front of a path; they
        /// are set only in the static constructor.
        /// </summary>
        private static string gameDirectory; 
        private static string musicDirectory; 

        public Utils()
        {
        }

        static Utils()
        {
            gameDirectory = "Game";
            musicDirectory = "Music";
        }

        /// <summary>
        /// Grows or shrinks array to expectedSize, keeping existing elements up to the new length,
        /// and returns the old length (0 when array was null) so callers can start filling from
        /// there; for example, length 3 resized to 5 returns 3, with slots 3 and 4 left at default.
        /// </summary>
        public static int InitializeAutoResize<T>(ref T[] array, int expectedSize)
        {
            if (array == null)
            {
                array = new T[expectedSize];
                return 0;
            }
            var oldSize = array.Length;
            System.Array.Resize(ref array, expectedSize);
            return oldSize;
        }

        /// <summary>
        /// Packs a coordinate pair into a colour: the low 8 bits of x go in r and those of y in g,
        /// and the next 4 bits of each go in the low and high nibbles of b, so values in 0..4095
        /// round-trip through DecodePosition. Example: (300, 600) gives r=44, g=88, b=1+2*16=33.
        /// </summary>
        public static Color32 EncodePosition(int x, int y)
        {
            int hx = x >> 8;
            int hy = y >> 8;

            return new Color32((byte)(x & 255), (byte)(y & 255), (byte)((hx & 15) + (hy << 4)), 255);
        }

        /// <summary>
        /// Reverses EncodePosition: for r=44, g=88, b=33, x=44+(33&amp;15)*256=300 and
        /// y=88+(33&gt;&gt;4)*256=600.
        /// </summary>
        public static void DecodePosition(Color32 col, out int x, out int y)
        {
            x = col.r;
            y = col.g;
            int hx = col.b;
            x += (hx & 15) << 8;
            y += (hx >> 4) << 8;
        }

        /// <summary>
        /// Loads the level texture from Resources only while mainTex is still null, so repeated
        /// calls keep the first loaded reference.
        /// </summary>
        public static void LoadLevelTextures(ref Texture mainTex)
        {
            if (mainTex == null)
            {
                mainTex = Resources.Load<UnityEngine.Texture>("Textures/LevelTextures");
            }
        }

        /// <summary>
        /// Sorts arr in place by object name with string.CompareTo, which is culture-sensitive, and
        /// returns the same array instance.
        /// </summary>
        public static Component[] SortByName(Component[] arr)
        {
            System.Array.Sort(arr, ObjectComparison);
            return arr;
        }

        private static int ObjectComparison(Component a, Component b)
        {
            return a.name.CompareTo(b.name);
        }


        /// <summary>
        /// Walks every opaque texel (alpha &gt; 0) of the sprite's texture rectangle and reports
        /// where it lands by calling putPixel(targetX, targetY, sourceX, sourceY), leaving the
        /// actual writing to the caller. colors must hold the rectangle's width*height pixels row
        /// by row, indexed x + y*width. The sprite is centred on position through an integer-halved
        /// pivot, and totalTargetHeight is added to every target y.
        /// </summary>
        public static void DrawSpriteAlgorithm(int totalTargetHeight, Sprite sprite, Color32[] colors, Vector2 position, float rotation, Action<int, int, int, int> putPixel)
        {
            // Get source sprite properties
            int width = (int)sprite.textureRect.width;
            int height = (int)sprite.textureRect.height;

            int sourceX = (int)sprite.textureRect.x;
            int sourceY = (int)sprite.textureRect.y;

            // Pivot
            Vector2 pivot = new Vector2(width / 2, height / 2);

            // rotation is in radians, as Mathf.Sin and Cos take it; zero skips the trigonometry
            // and uses the plain copy below.
            if (rotation != 0)
            {
                float sinA = Mathf.Sin(rotation);
                float cosA = Mathf.Cos(rotation);

                Vector2 newPixel = Vector2.zero;
                Vector2 pos = Vector2.zero;

                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        // Offsets are measured from the texel centre (+0.5) relative to the pivot,
                        // then rotated about position.
                        pos.x = x - pivot.x + 0.5f;
                        pos.y = y - pivot.y + 0.5f;

                        if (colors[x + y * width].a > 0)
                        {
                            newPixel.x = position.x + (pos.x * cosA - pos.y * sinA);
                            newPixel.y = position.y + (pos.y * cosA + pos.x * sinA);

                            float yPos = newPixel.y + totalTargetHeight;

                            int roundX = Mathf.RoundToInt(newPixel.x);
                            int floorY = (int)yPos;
                            int roundY = Mathf.RoundToInt(yPos);

                            // When y rounds up, the texel straddles two rows and is written to
                            // both, nearer row last. Example: yPos 10.7 has floor 10 and round 11;
                            // 11 is nearer, so row 10 is written first and row 11 second.
                            if (floorY != roundY)
                            {
                                float roundDist = Mathf.Abs(roundY - yPos);
                                float floorDist = Mathf.Abs(floorY - yPos);

                                if (roundDist < floorDist)
                                {
                                    putPixel(roundX, floorY, sourceX + x, sourceY + y);
                                    putPixel(roundX, roundY, sourceX + x, sourceY + y);
                                }
                                else
                                {
                                    putPixel(roundX, roundY, sourceX + x, sourceY + y);
                                    putPixel(roundX, floorY, sourceX + x, sourceY + y);
                                }
                            }
                            else
                            {
                                putPixel(roundX, floorY, sourceX + x, sourceY + y);
                            }
                        }
                    }
                }

            } else
            {
                // Unrotated case: a straight offset copy, with target coordinates truncated to
                // ints rather than rounded.
                Vector2 origin = position - pivot;
                for (int px = 0; px < width; px++)
                {
                    for (int py = 0; py < height; py++)
                    {
                        if (colors[px + py * width].a > 0)
                        {
                            putPixel(((int)(px + origin.x)), ((int)(py + origin.y + totalTargetHeight)), sourceX + px, sourceY + py);
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Queries the 3D physics scene with a sphere at position (z = 0) on hostileLayer and skips
        /// colliders that sieveTest rejects (a null sieveTest keeps all). Each remaining collider
        /// goes to onCollision with Vector2.zero and the query position, and the first true result
        /// stops the scan.
        /// </summary>
        public static void TestProximity(Vector2 position, float radius, LayerMask hostileLayer, Func<Collider, bool> sieveTest, Func<Vector2, Vector2, Collider, bool> onCollision)
        {
            Collider[] colliders = Physics.OverlapSphere(position, radius, hostileLayer);

            for (int i = 0; i < colliders.Length; i++)
            {
                Collider hostile = colliders[i];
                if (sieveTest != null && !sieveTest(hostile))
                {
                    continue;
                }
                if (onCollision(Vector2.zero, position, hostile))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Example: 3 and 10 give 3/10.
        /// </summary>
        public static string FormatSecrets(int secrets, int max)
        {
            return secrets.ToString() + "/" + max.ToString();
        }

        /// <summary>
        /// Draws a tinted box of size world units centred on position, converted to screen space
        /// through Pixelation's scale; GUI calls like this only work inside OnGUI. GUI.color is
        /// restored afterwards so later GUI drawing keeps its own tint.
        /// </summary>
        public static void DrawAreaGizmo(Vector2 position, Vector2 size, Color color)
        {
            float scale = Pixelation.Instance.Scale;
            Vector2 center = Pixelation.Instance.GameWorldToScreen(position);

            Color prevColor = GUI.color;
            GUI.color = color;
            GUI.Box(new Rect(-size.x / 2f * scale + center.x, -size.y / 2f * scale + center.y, size.x * scale, size.y * scale), string.Empty);
            GUI.color = prevColor;
        }

        /// <summary>
        /// Emits 16 single spark particles, each in a random direction (normalized, and zero in the
        /// rare case both random components are zero) with a speed of 0.1–3 divided by the current
        /// Time.deltaTime.
        /// </summary>
        public static void SparksExplosion(Vector2 position)
        {
            ParticleSystemData explosionSpark = SharedParticleSystem.GetParticleSystem("ExplosionSpark");
            for (int i = 0; i < 16; i++)
            {
                Vector2 velocity = new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)).normalized;
                SharedParticleSystem.Emit(explosionSpark, 1, position, velocity * UnityEngine.Random.Range(0.1f, 3f) / UnityEngine.Time.deltaTime, 5f, UnityEngine.Random.Range(5f, 10f));
            }
        }

        /// <summary>
        /// Spawns blood paint drops and, when gibParticle is given, pooled gib objects, all moving
        /// out from position in random directions plus the inherited velocity. The angle is a
        /// random integer 0–359 passed straight to Cos and Sin.
        /// </summary>
        public static void GoreExplosion(Vector2 position, Vector2 velocity, PersistentShit gibParticle, int blood = 70, int gibs = 10)
        {
            for (int i = 0; i < blood; i++)
            {
                float angle = UnityEngine.Random.Range(0, 360);
                // Drop speed is 1.5–4, the integer argument is 50–69 because Range with ints
                // excludes its maximum, and about 30% of drops get the final flag set.
                PaintSystem.Current.Spawn(position, new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * UnityEngine.Random.Range(1.5f, 4f) + velocity, UnityEngine.Random.Range(50, 70), true, ConstSettingsManager.GetBloodColor(), 0, UnityEngine.Random.value > 0.7f);
            }

            if (gibParticle != null)
            {
                for (int k = 0; k < gibs; k++)
                {
                    float angle = UnityEngine.Random.Range(0, 360);
                    // Each gib is taken from ObjectPool and given position, a velocity of 1.5–2.3
                    // plus velocity, and a random z rotation, then passed to ObjectPool.Done.
                    PersistentShit shit = ObjectPool.Next(gibParticle);
                    shit.unityPhysical.RealPosition = position;
                    shit.unityPhysical.Velocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * UnityEngine.Random.Range(1.5f, 2.3f) + velocity;
                    shit.transform.rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360));
                    ObjectPool.Done(shit);
                }
            }
        }

        /// <summary>
        /// Coroutine that yields one frame at a time until sec seconds of Time.time have passed or
        /// menu submit is pressed. Time.time stops while timeScale is 0, so in that case only a
        /// press ends it.
        /// </summary>
        public static IEnumerator WaitForSecondsOrKey(float sec)
        {
            float start = Time.time;
            // A press already held at the start cannot cut the wait short; it must be released
            // first. Example: submit is held on entry, released the next frame and pressed again
            // later, and only that later press breaks out.
            bool canInterrupt = !UnityShared.Input.GameInput.IsGroupPressed(UnityShared.Input.GameInput.menuSubmit);
            while (Time.time - start < sec)
            {
                bool interrupt = UnityShared.Input.GameInput.IsGroupPressed(UnityShared.Input.GameInput.menuSubmit);
                if (canInterrupt && interrupt)
                {
                    break;
                }
                if (!interrupt)
                {
                    canInterrupt = true;
                }
                yield return null;
            }
            yield break;
        }

        /// <summary>
        /// Formats as hh:mm:ss with placeholder parts: zero hours show -- when minutes are below 10
        /// and -0 otherwise, and zero minutes show -0. Examples: 35 s gives --:-0:35, 305 s gives
        /// --:05:05, 900 s gives -0:15:00 and 3725 s gives 01:02:05. Fractions are truncated, and
        /// infinity gives ?.
        /// </summary>
        public static string FormatTimeScore(float time)
        {
            if (float.IsInfinity(time)) return "?";
            int ts = (int)time;
            int s = ts % 60;
            int m = (ts / 60) % 60;
            int h = ts / 3600;
            return FormatPartTime(h, m < 10 ? "--" : "-0") + ":" + FormatPartTime(m, "-0") + ":" + FormatPartTime(s, "00");
        }

        /// <summary>
        /// Minutes and seconds only; the modulo drops hours, so 3725 s gives 02:05.
        /// </summary>
        public static string FormatShortTime(float time)
        {
            if (float.IsInfinity(time)) return "?";
            int ts = (int)time;
            int s = ts % 60;
            int m = (ts / 60) % 60;
            return string.Format("{0:00}:{1:00}", m, s);
        }

        /// <summary>
        /// Hours are not capped; 3725 s gives 01:02:05.
        /// </summary>
        public static string FormatTime(float time)
        {
            if (float.IsInfinity(time)) return "?";
            int ts = (int)time;
            int s = ts % 60;
            int m = (ts / 60) % 60;
            int h = ts / 3600;

            return string.Format("{0:00}:{1:00}:{2:00}", h, m, s);
        }

        /// <summary>
        /// Returns unimportant for 0, a two-digit value below 100, and 99 for anything larger.
        /// </summary>
        private static string FormatPartTime(int partTime, string unimportant)
        {
            if (partTime == 0) return unimportant;
            else if (partTime < 100) return partTime.ToString("00");
            else
            {
                return "99";
            }
        }


        /// <summary>
        /// Returns whether any element satisfies doesSatisfyThreshold and stores in item the last
        /// one that does, assuming the predicate holds for a leading run of arr and fails after it.
        /// Each hit moves the search right and each miss moves it left. item is left untouched when
        /// nothing satisfies, including for an empty array.
        /// </summary>
        public static bool BinarySearchThreshold<T, U>(T[] arr, U value, Func<T, U, bool> doesSatisfyThreshold, ref T item)
        {
            int first = 0;
            int last = arr.Length - 1;
            bool satisfied = false;

            while (last >= first)
            {
                // Example: arr 0,10,20,30, value 25, predicate a <= v: mid 1 hits (item 10), mid 2
                // hits (item 20), mid 3 misses, and the loop ends with item 20.
                int mid = (first + last) / 2;
                if (doesSatisfyThreshold(arr[mid], value))
                {
                    item = arr[mid];
                    satisfied = true;
                    first = mid + 1;
                }
                else
                {
                    last = mid - 1;
                }
            }

            return satisfied;
        }

        /// <summary>
        /// Copies pairs in the dictionary's enumeration order.
        /// </summary>
        public static List<KeyValuePair<T, K>> DictionaryToList<T, K>(Dictionary<T, K> dict)
        {
            var list = new List<KeyValuePair<T, K>>();
            foreach (var pair in dict)
            {
                list.Add(pair);
            }
            return list;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate or null key, so the list must hold distinct keys.
        /// </summary>
        public static Dictionary<T, K> ListToDictionary<T, K>(List<KeyValuePair<T, K>> list)
        {
            var dict = new Dictionary<T, K>();
            foreach (var pair in list)
            {
                dict.Add(pair.Key, pair.Value);
            }
            return dict;
        }

        /// <summary>
        /// Instantiates prefab at parent's position with no rotation, then parents the result while
        /// keeping its world placement. Only Components and GameObjects are parented; any other
        /// Object type is returned unparented.
        /// </summary>
        public static T Create<T>(T prefab, Transform parent) where T : UnityEngine.Object
        {
            T t = UnityEngine.Object.Instantiate(prefab, parent.position, Quaternion.identity);

            Component component = t as Component;
            if (component != null)
            {
                component.transform.SetParent(parent, true);
            }
            GameObject gameObject = t as GameObject;
            if (gameObject != null)
            {
                gameObject.transform.SetParent(parent, true);
            }
            return t;
        }

        /// <summary>
        /// Resolves path under the writable persistent data folder.
        /// </summary>
        public static string GetConfigPath(string path)
        {
            return Path.Combine(Application.persistentDataPath, path);
        }

        /// <summary>
        /// Gives a relative result such as Game/level.txt; Path.Combine returns path itself if it
        /// is rooted.
        /// </summary>
        public static string GetGamePath(string path)
        {
            return Path.Combine(gameDirectory, path);
        }

        public static string GetMusicPath(string path)
        {
            return Path.Combine(musicDirectory, path);
        }

        public static string GetAbsolutePath(string path)
        {
            return Path.Combine(Application.streamingAssetsPath, path);
        }

        /// <summary>
        /// Example: level.txt becomes streamingAssetsPath/Game/level.txt.
        /// </summary>
        public static string GetAbsoluteGamePath(string path)
        {
            string modified = GetGamePath(path);
            return Path.Combine(Application.streamingAssetsPath, modified);
        }

        public static string GetAbsoluteMusicPath(string path)
        {
            string modified = GetMusicPath(path);
            return Path.Combine(Application.streamingAssetsPath, modified);
        }
        /// <summary>
        /// Ensures path ends in a separator, leaving it unchanged if it already ends in either
        /// kind. Otherwise it appends the primary separator when path already uses it and the
        /// alternate one if not; on Windows C:\data gets a backslash while data gets a forward
        /// slash.
        /// </summary>
        public static string PathAddBackslash(string path)
        {
            string separator, altSeparator;
            separator = Path.DirectorySeparatorChar.ToString();
            altSeparator = Path.AltDirectorySeparatorChar.ToString();

            // They're always one character but EndsWith is shorter than
            // array style access to last path character.
            if (path.EndsWith(separator) || path.EndsWith(altSeparator))
                return path;
            if (path.Contains(separator))
                return path + separator;
            else
                return path + altSeparator;
        }

        /// <summary>
        /// Deactivates each GameObject before Destroy, because Destroy only takes effect at the end
        /// of the frame and the object would otherwise stay active until then. This version removes
        /// the whole GameObject, not just the component.
        /// </summary>
        public static void DeleteAll<T>(T[] objs) where T : Component
        {
            foreach (T t in objs)
            {
                t.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(t.gameObject);
            }
        }

        public static void DeleteAll(GameObject[] objs)
        {
            foreach (GameObject gameObject in objs)
            {
                gameObject.SetActive(false);
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Default value for type, except that string yields empty instead of null; value types get
        /// their zero-initialised instance and reference types get null.
        /// </summary>
        public static object GetDefault(Type type)
        {
            if (type == typeof(string))
            {
                return string.Empty;
            }
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        /// <summary>
        /// Builds a Regex from a pattern and a flag string in the style of /.../im: i adds
        /// IgnoreCase, m adds Multiline, and other characters are ignored.
        /// </summary>
        public static Regex Regex(string regex, string attr)
        {
            RegexOptions regexOptions = RegexOptions.None;
            for (int i = 0; i < attr.Length; i++)
            {
                char c = attr[i];
                if (c == 'i')
                {
                    regexOptions |= RegexOptions.IgnoreCase;
                }
                else if (c == 'm')
                {
                    regexOptions |= RegexOptions.Multiline;
                }
            }
            return new Regex(regex, regexOptions);
        }

        /// <summary>
        /// Collects obj's instance properties and fields, public or not, that carry attribType
        /// directly (inherit false), wrapped so callers can set them through one interface.
        /// </summary>
        public static ISettableMemberInfo[] GetSettableMembersWithAttribute(object obj, Type attribType)
        {
            MemberInfo[] members =
                obj.GetType().GetMembers(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            List<ISettableMemberInfo> properties = new List<ISettableMemberInfo>();
            for (int i = 0; i < members.Length; i++)
            {
                object[] attributes = members[i].GetCustomAttributes(attribType, false);
                if (attributes.Length > 0)
                {
                    ISettableMemberInfo member = null;
                    MemberInfo memberInfo = members[i];
                    if (memberInfo is PropertyInfo)
                    {
                        member = new PropertyInfoWrapper(memberInfo as PropertyInfo);
                    }
                    else if (memberInfo is FieldInfo)
                    {
                        member = new FieldInfoWrapper(memberInfo as FieldInfo);
                    }
                    properties.Add(member);
                }
            }
            return properties.ToArray();
        }

        /// <summary>
        /// Returns the first matching attribute, searching inherited ones too, or default(T) when
        /// there is none.
        /// </summary>
        public static T GetAttribute<T>(ICustomAttributeProvider attrProvider)
        {
            object[] attributes = attrProvider.GetCustomAttributes(typeof(T), true);
            if (attributes.Length > 0)
            {
                return (T)attributes[0];
            }
            return default(T);
        }

        public static T[] GetAttributes<T>(ICustomAttributeProvider attrProvider)
        {
            object[] attributes = attrProvider.GetCustomAttributes(typeof(T), true);
            T[] result = new T[attributes.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (T)attributes[i];
            }
            return result;
        }

        /// <summary>
        /// Sends msg to every active GameObject that FindObjectsOfType returns; DontRequireReceiver
        /// stops objects without a handler from raising an error.
        /// </summary>
        public static void SendMessageToAll(string msg, object data = null)
        {
            GameObject[] all = UnityEngine.Object.FindObjectsOfType<GameObject>();
            SendMessageTo(all, msg, data);
        }

        public static void SendMessageTo(GameObject[] objects, string msg, object data = null)
        {
            foreach (GameObject gameObject in objects)
            {
                gameObject.SendMessage(msg, data, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Like SendMessageTo, but BroadcastMessage also reaches each object's children, so a child
        /// that is itself in objects receives msg more than once.
        /// </summary>
        public static void BroadcastMessageTo(GameObject[] objects, string msg, object data = null)
        {
            foreach (GameObject gameObject in objects)
            {
                gameObject.BroadcastMessage(msg, data, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Keeps, in input order, the objects whose name matches expression; IsMatch finds a match
        /// anywhere in the name unless the pattern is anchored.
        /// </summary>
        public static T[] Filter<T>(T[] input, Regex expression) where T : UnityEngine.Object
        {
            List<T> result = new List<T>();
            for (int i = 0; i < input.Length; i++)
            {
                T t = input[i];
                if (expression.IsMatch(t.name))
                {
                    result.Add(t);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Integer Random.Range excludes its maximum, so every index is equally likely; an empty
        /// array throws.
        /// </summary>
        public static T RandomItem<T>(T[] items)
        {
            return items[UnityEngine.Random.Range(0, items.Length)];
        }

        /// <summary>
        /// Loads all T assets under a Resources path, then keeps those whose names match
        /// expression.
        /// </summary>
        public static T[] LoadResourcesFiltered<T>(string path, string expression) where T : UnityEngine.Object
        {
            return Filter<T>(UnityEngine.Resources.LoadAll<T>(path), new Regex(expression));
        }

        /// <summary>
        /// Fisher–Yates shuffle in place: position i swaps with a random index from i to the end,
        /// itself included. Returns the same array.
        /// </summary>
        public static Array Shuffle(Array arr)
        {
            for (int i = 0; i < arr.Length - 1; i++)
            {
                int random = UnityEngine.Random.Range(i, arr.Length);
                object temp = arr.GetValue(i);
                arr.SetValue(arr.GetValue(random), i);
                arr.SetValue(temp, random);
            }
            return arr;
        }

        public static List<T> Shuffle<T>(List<T> arr)
        {
            int length = arr.Count;
            for (int i = 0; i < length - 1; i++)
            {
                int random = UnityEngine.Random.Range(i, length);
                T temp = arr[i];
                arr[i] = arr[random];
                arr[random] = temp;
            }
            return arr;
        }

        /// <summary>
        /// True when no collider on levelLayerMask lies on the 3D ray from positionA towards
        /// positionB within the distance between them.
        /// </summary>
        public static bool IsVisible(Vector2 positionA, Vector2 positionB, LayerMask levelLayerMask)
        {
            Vector2 direction = positionB - positionA;
            float distance = direction.magnitude;
            return IsVisible(positionA, direction, distance, levelLayerMask);
        }

        public static bool IsVisible(Vector2 position, Vector2 direction, float distance, LayerMask levelLayerMask)
        {
            return !Physics.Raycast(new Ray(position, direction), distance, levelLayerMask);
		}

        /// <summary>
        /// Process-wide cache of asset names per folder and type. Entries are never removed, and
        /// every caller gets the same List instance, so changing a returned list changes the cache.
        /// </summary>
        private static Dictionary<FileListEntry, List<string>> assetDirectoryCache = new Dictionary<FileListEntry, List<string>>();
		/// <summary>
		/// Cache key; as a struct with default equality, two keys match when both type and query
		/// are equal.
		/// </summary>
		private struct FileListEntry {
			public Type type;
			public string query;
		}

        public static List<string> GetAssetsInDirectory<T>(string dir) where T: UnityEngine.Object {
			return GetAssetsInDirectory (dir, typeof(T));
		}

		/// <summary>
		/// On a cache miss, loads every asset of type under dir from Resources, records their
		/// names, caches the list and asks Unity to unload assets that are no longer referenced.
		/// </summary>
		public static List<string> GetAssetsInDirectory(string dir, Type type) {
			List<string> dirs = null;
			FileListEntry entry = new FileListEntry ();
			entry.type = type;
			entry.query = dir;

			if (!assetDirectoryCache.TryGetValue(entry, out dirs)) {
				UnityEngine.Object[] files = UnityEngine.Resources.LoadAll (dir, type);
				dirs = new List<string> ();
				for (int i = 0; i < files.Length; i++) {
					dirs.Add (files [i].name);
				}
				assetDirectoryCache[entry] = dirs;
				UnityEngine.Resources.UnloadUnusedAssets();
			}

			return dirs;
		}

        /// <summary>
        /// Calls fieldReader with each public field value of obj that is a T; null values fail the
        /// is test and are skipped.
        /// </summary>
        public static void IterateOverFields<T>(object obj, Action<T> fieldReader)
        {
            FieldInfo[] fields = obj.GetType().GetFields();

            for (int i = 0; i < fields.Length; i++)
            {
                object subField = fields[i].GetValue(obj);
                if (subField is T)
                {
                    fieldReader((T)subField);
                }
            }
        }
        
        /// <summary>
        /// Returns the public fields of B whose declared type is exactly T; fields of a derived or
        /// base type of T are left out.
        /// </summary>
        public static FieldInfo[] GetFields<B, T>()
        {
            FieldInfo[] allFields = typeof(B).GetFields();
            List<FieldInfo> tFields = new List<FieldInfo>();
            Type TType = typeof(T);

            for (int i = 0; i < allFields.Length; i++)
            {
                FieldInfo field = allFields[i];
                if (field.FieldType == TType)
                {
                    tFields.Add(field);
                }
            }

            return tFields.ToArray();
        }

    }

}
