/*
 * Lets the in-game level editor paint tiled textures, stamp decal sprites or reset tile alpha on
 * the foreground or background level layer. At load, sprites from one resource folder are grouped
 * by name prefix into index lists that point into one shared textures array. DoEditorWindow draws
 * the options and sprite grids each GUI pass. HandleMouseEvents moves a brush preview under the
 * cursor and, on a left click or drag, writes into the chosen layer and records an undo step.
 * Picking a texture fills textureColors and mappedTexture, which both painting and the preview
 * read, so ChooseTexture must run before any drawing; Awake does that.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityShared.Common;
using Butcher.Game;
using Butcher.Game.Level;
using Butcher.CameraUtils;

namespace Butcher.InGameEditor.Panels
{
	public class TexturePanel : EditorPanel
	{
		/// <summary>
		/// Gets a brush-local position scaled by the brush half-size, so each axis lies in [-1, 1);
		/// DrawLevelTexture skips the pixel when the result is below 1.
		/// </summary>
		private delegate float BlendingFunc(Vector2 pos, float size);

		public enum DrawingMode
		{
            TEXTURE,
			DECAL,
			RESET_ALPHA
		}

		/// <summary>
		/// Pairs a label with a blending function; ToString returns the label so the entry can be
		/// shown by its name.
		/// </summary>
		private class Blending
		{
			public string name;
			public BlendingFunc func;

			public override string ToString()
			{
				return name;
			}
		}

		private delegate void ChooseSprite(int id);

		/// <summary>
		/// Upper bound of the offset sliders, and the period that Ctrl-drag wraps the texture
		/// offset into.
		/// </summary>
		private const int maxOffset = 32;
		private const int maxSize = 128;

		/// <summary>
		/// A sprite goes to the first prefix it starts with, so the order matters; entry 0 is also
		/// the filter selected at start.
		/// </summary>
		static private string[] filters;

		/// <summary>
		/// Maps each prefix to indices into textures, not into the raw resource array.
		/// </summary>
		private Dictionary<string, List<int>> filteredSprites = new Dictionary<string, List<int>>();

		private Sprite[] textures;
		/// <summary>
		/// Thumbnail rectangles, indexed like textures; rewritten by ComputeTextureGridLayout each
		/// time a grid is drawn and read back for drawing and hit tests.
		/// </summary>
		private Rect[] textureLayout;
		/// <summary>
		/// The static constructor runs before instance field initializers, so filters is already
		/// filled here.
		/// </summary>
		private string selectedFilterName = filters[0];
		private int filterDropDownID = CommonGUI.GetNextContentID();
		private List<int> selectedFilter;
		/// <summary>
		/// Pixels of the current texture as returned by GetPixels, read as x + y * width.
		/// </summary>
		private Color32[] textureColors;
		private int currentOutline;
		private int currentTexture;

		private int blendingMenuID;
		private static Blending[] blendings;
		private int edgeSize = 8;
		private bool snapToGrid = true;
        private bool canDrawEdgesLighting = true;

        private LevelLayer visualLevelLayer;
		private Vector2 scrollPosition;
		private Vector2 outlineScrollPosition;
        /// <summary>
        /// Offset, in pixels, added before the brush samples the texture; each axis stays in [0,
        /// maxOffset].
        /// </summary>
        private Vector2 textureOffset;

		/// <summary>
		/// Only refreshed while Ctrl is up, so during a Ctrl-drag it holds the point where the drag
		/// started.
		/// </summary>
		private Vector2 mousePos;
        /// <summary>
        /// Snapshot of textureOffset taken with mousePos; a Ctrl-drag adds its delta to this value
        /// rather than to the live offset.
        /// </summary>
        private Vector2 dragTextureOffset;

		private Blending currentBlending;
        private int tileSize;
        private bool drawEdges = false;
        private bool drawOnlyEdgesLighting;
		private DrawingMode drawingMode = DrawingMode.TEXTURE;

		[SerializeField]
		private SpriteRenderer decalBrush;

		[SerializeField]
		private MeshRenderer textureBrush;
		private Texture2D mappedTexture;
		private MaterialPropertyBlock texturePropertyBlock;
		/// <summary>
		/// Brush side length in pixels, kept a multiple of 8 within 8..maxSize; half of it is
		/// passed to the drawing methods as a radius.
		/// </summary>
		private int size = 16;

		private LayerMask obstacleMask;

		public override string ToString()
		{
			return "Textures";
		}

		/// <summary>
		/// Organic keeps a pixel when clamp01(1 - |pos|) + 0.5 * random &gt; 0.5, with the ternary
		/// applied to the whole sum. At the centre it is always kept; at |pos| &gt;= 1 it never is,
		/// since 0.5 * random cannot exceed 0.5; at |pos| = 0.6 it is kept when random &gt; 0.2,
		/// about 80% of the time.
		/// </summary>
		static TexturePanel()
		{
			filters = new string[]
			{
				"textures",
				"stairs",
				"city",
				"decals",
				"outdoor",
				"lamps",
				"door_and_windows",
				"outline",
				"key_area",
			};

			blendings = new[] { 
				new Blending { name = "Box", func = (pos, size) => 1},
				new Blending { name = "Organic", func = (pos, size) => Mathf.Clamp01(1.0f - pos.magnitude) + 0.5f * Random.value > 0.5f ? 1 : 0},
			};

            // The eight neighbour directions that IsEdge scales by edgeSize.
            edgeWindow = new int[,]
            {
                {-1, -1},
                { 0, -1},
                { 1, -1},
                {-1,  0},
                { 1,  0},
                {-1,  1},
                { 0,  1},
                { 1,  1},
            };

            edgeWindowPoints = edgeWindow.GetLength(0);
		}

		/// <summary>
		/// LoadResources must come before ChooseTexture(0), which reads textures, and the property
		/// block must exist before ChooseTexture adds a texture to it.
		/// </summary>
		private void Awake()
		{
			LoadResources();
			blendingMenuID = CommonGUI.GetNextContentID();
			currentBlending = blendings[0];
            texturePropertyBlock = new MaterialPropertyBlock();
			scrollPosition = Vector2.zero;
			outlineScrollPosition = Vector2.zero;

			ChooseTexture(0);
			obstacleMask = GameManager.levelObstacleMask;
		}

		/// <summary>
		/// Keeps only sprites that match some prefix, so textures is compacted and its indices are
		/// the ones stored in filteredSprites. The dictionary lookups at the end throw unless at
		/// least one "textures" sprite and one "outline" sprite were found.
		/// </summary>
		private void LoadResources()
		{
			Sprite[] allTextures = Resources.LoadAll<Sprite>("Textures/LevelTextures");
			List<Sprite> textureList = new List<Sprite>();
			for (int i = 0; i < allTextures.Length; i++)
			{
				Sprite sprite = allTextures[i];
				for (int j = 0; j < filters.Length; j++)
				{
					string filter = filters[j];

					if (sprite.name.StartsWith(filter))
					{
						List<int> tmpList;
						if (!filteredSprites.TryGetValue(filter, out tmpList))
						{
							tmpList = new List<int>();
							filteredSprites[filter] = tmpList;
						}

						tmpList.Add(textureList.Count);
						textureList.Add(sprite);
						break;
					}
				}
			}

			textures = textureList.ToArray();
			textureLayout = new Rect[textures.Length];
			selectedFilter = filteredSprites["textures"];
            currentOutline = filteredSprites["outline"][0];
		}

		/// <summary>
		/// tileSize is read here from the level data; snapping and ResetAlpha depend on it, so it
		/// must be nonzero.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			visualLevelLayer = LevelManager.Instance.Foreground;
		    tileSize = (int)level.data.tileSize.x;
		}

		protected override void DoEditorWindow()
		{
			DrawOptions();
			DrawLayerMenu();
			DrawBlendingMenu();
			
			if (drawingMode != DrawingMode.RESET_ALPHA)
			{
				GUILayout.Label("Texture filter:");

				string tmpFilter = CommonGUI.DropDown(filterDropDownID, filters, selectedFilterName);
				if (tmpFilter != selectedFilterName)
				{
					// Throws if the chosen prefix matched no sprite, since only prefixes that
					// matched get a list.
					selectedFilter = filteredSprites[tmpFilter];
					selectedFilterName = tmpFilter;
				}

                scrollPosition = DrawSprites(scrollPosition, "texture", currentTexture, selectedFilter, ChooseTexture);

				if (drawEdges)
				{
                    outlineScrollPosition = DrawSprites(outlineScrollPosition, "outline", currentOutline, filteredSprites["outline"], ChooseOutline);
				}
			}
		}

		private void ChooseOutline(int tex)
		{
			currentOutline = tex;
		}

		/// <summary>
		/// Copies the sprite's rectangle out of its atlas, which needs the source texture to be
		/// readable. The copy feeds the pixel tests in DrawLevelTexture and a repeating Texture2D
		/// used by the brush preview. The previous Texture2D is destroyed first so that repeated
		/// picks do not pile up textures.
		/// </summary>
		private void ChooseTexture(int tex)
		{
			Rect r = textures[tex].textureRect;
			Color[] colorsF = textures[tex].texture.GetPixels((int)r.x, (int)r.y, (int)r.width, (int)r.height);
			textureColors = new Color32[colorsF.Length];
			for (int i = 0; i < colorsF.Length; i++)
			{
				textureColors[i] = colorsF[i];
			}

			if (mappedTexture != null)
			{
				Destroy(mappedTexture);
			}
			mappedTexture = new Texture2D((int)r.width, (int)r.height, TextureFormat.RGBA32, false);
			mappedTexture.wrapMode = TextureWrapMode.Repeat;
			mappedTexture.SetPixels32(textureColors);
			mappedTexture.Apply();

            texturePropertyBlock.AddTexture("_MainTex", mappedTexture);

			currentTexture = tex;
		}

		private void DrawOptions()
		{
			GUILayout.Label("MMB - pick texture");

			GUILayout.BeginHorizontal();
			// The three toggles act as radio buttons: ticking one sets the mode, and the next pass
			// shows only that one as on.
			if (GUILayout.Toggle(drawingMode == DrawingMode.TEXTURE, "Texture")) { drawingMode = DrawingMode.TEXTURE; }
			if (GUILayout.Toggle(drawingMode == DrawingMode.DECAL, "Decal")) { drawingMode = DrawingMode.DECAL; }
			if (GUILayout.Toggle(drawingMode == DrawingMode.RESET_ALPHA, "Reset alpha")) { drawingMode = DrawingMode.RESET_ALPHA; }
			GUILayout.EndHorizontal();

			snapToGrid = GUILayout.Toggle(snapToGrid, "Snap to tiles");

			if (drawingMode != DrawingMode.DECAL)
			{
				if (drawingMode != DrawingMode.RESET_ALPHA)
				{
				    drawEdges = GUILayout.Toggle(drawEdges, "Draw edges");
				    drawOnlyEdgesLighting = GUILayout.Toggle(drawOnlyEdgesLighting, "Redraw only edges lighting");
                    canDrawEdgesLighting = GUILayout.Toggle(canDrawEdgesLighting, "Can draw edges lighting");
					if (drawEdges)
					{
						GUILayout.Label("Edge size:");
						edgeSize = CommonGUI.IntField(edgeSize);
					}
				}

				GUILayout.Space(10);
				GUILayout.BeginHorizontal();
				GUILayout.Label("Brush size");
				// The slider result is rounded to a multiple of 8 and clamped to 8..maxSize,
				// matching the steps of the scroll wheel.
				size = Mathf.Clamp(Mathf.RoundToInt(CommonGUI.NumberSliderField(size, 1, maxSize) / 8) * 8, 8, maxSize);
				GUILayout.EndHorizontal();

				if (drawingMode != DrawingMode.RESET_ALPHA)
				{
					GUILayout.Label("Texture offset:");

					GUILayout.BeginHorizontal();
					GUILayout.Label("x");
					textureOffset.x = (int)CommonGUI.NumberSliderField(textureOffset.x, 0, maxOffset);
					GUILayout.EndHorizontal();

					GUILayout.BeginHorizontal();
					GUILayout.Label("y");
					textureOffset.y = (int)CommonGUI.NumberSliderField(textureOffset.y, 0, maxOffset);
					GUILayout.EndHorizontal();
				}
			}

			GUILayout.Space(10);
		}

		/// <summary>
		/// Same radio-button pattern as the mode toggles; the chosen layer is where every paint,
		/// pick and edge test goes.
		/// </summary>
		private void DrawLayerMenu()
		{
			GUILayout.Label("Texture layer");
			if (GUILayout.Toggle(visualLevelLayer == LevelManager.Instance.Foreground, "Foreground"))
			{
				visualLevelLayer = LevelManager.Instance.Foreground;
			}
			if (GUILayout.Toggle(visualLevelLayer == LevelManager.Instance.Background, "Background"))
			{
				visualLevelLayer = LevelManager.Instance.Background;
			}

			GUILayout.Space(10);
		}

		private void DrawBlendingMenu()
		{
			if (drawingMode != DrawingMode.RESET_ALPHA)
			{
				GUILayout.Label("Blending function");

				currentBlending = CommonGUI.DropDown(blendingMenuID, blendings, currentBlending);

				GUILayout.Space(10);
			}
		}

        /// <summary>
        /// Returns the scroll position because Vector2 is a value type; the caller must store it
        /// for the next frame. The layout is computed before the inner scroll view opens because
        /// its content height sets the scroll range. Clicks are tested against textureLayout in the
        /// inner view's local coordinates, which are the same coordinates the thumbnails are drawn
        /// in.
        /// </summary>
        private Vector2 DrawSprites(Vector2 scrollPosition, string text, int currentSprite, List<int> spriteIDs, ChooseSprite chooseSprite)
		{
			GUILayout.Label("Selected " + text);
			GUILayout.BeginScrollView(Vector2.zero, GUILayout.Height(32));
			if (currentSprite >= 0)
			{
				Texture texture = textures[currentSprite].texture;
				Rect rect = textures[currentSprite].textureRect;
				// The UV rectangle is the sprite's pixel rectangle divided by the atlas size, and
				// the preview is drawn at twice the sprite size.
				GUI.DrawTextureWithTexCoords(new Rect(0, 0, rect.width * 2, rect.height * 2), texture, new Rect(rect.x / texture.width, rect.y / texture.height, rect.width / texture.width, rect.height / texture.height));
			}
			GUILayout.EndScrollView();

			GUILayout.Space(10);
			GUILayout.Label("Available " + text + "s");

			const int textureGridWidth = 220;
			const int textureGridHalfWidth = 200;
			const int textureGridHeight = 120;
			const int margin = 2;

			GUILayout.BeginScrollView(Vector2.zero, GUILayout.Height(textureGridHeight + 4));
            Rect totalGridSize = ComputeTextureGridLayout(spriteIDs, margin, textureGridHalfWidth);
			// The content is at least as tall as the view; the horizontal bar is hidden and the
			// vertical bar always shown.
			scrollPosition = GUI.BeginScrollView(new Rect(0, 0, textureGridWidth, textureGridHeight), scrollPosition, new Rect(0, 0, textureGridHalfWidth, Mathf.Max(textureGridHeight, totalGridSize.y)), false, true);

			for (int i = 0; i < spriteIDs.Count; i++)
			{
				int index = spriteIDs[i];

				Texture texture = textures[index].texture;
				Rect rect = textures[index].textureRect;
                Rect textureRect = textureLayout[index];

				GUI.DrawTextureWithTexCoords(textureRect, texture, new Rect(rect.x / texture.width, rect.y / texture.height, rect.width / texture.width, rect.height / texture.height));
				if (Event.current.type == EventType.MouseDown && textureRect.Contains(Event.current.mousePosition))
				{
					chooseSprite(index);
				}
			}

			GUI.EndScrollView();
            GUILayout.EndScrollView();

			return scrollPosition;
		}

        /// <summary>
        /// Flows thumbnails left to right and starts a new row when the next one would cross
        /// maxWidth. The returned rectangle's y is the total content height.
        /// </summary>
        private Rect ComputeTextureGridLayout(List<int> spriteIDs, float margin, float maxWidth)
        {
            float maxHeight = 0;
            Rect textureRect = new Rect(0, 0, 32, 32);
            for (int i = 0; i < spriteIDs.Count; ++i)
            {
                int index = spriteIDs[i];

                Rect rect = textures[index].textureRect;
                // Small sprites are enlarged up to 3x: width 16 gives ceil(4) clamped to 3, so 48
                // px; width 32 gives 2, so 64 px; width 64 or more stays 1x.
                int multiplier = Mathf.Clamp(Mathf.CeilToInt(64.0f / rect.width), 1, 3);

                textureRect.width = rect.width * multiplier;
                textureRect.height = rect.height * multiplier;
                textureLayout[index] = textureRect;
                textureRect.x += textureRect.width + margin;

                if (textureRect.height > maxHeight)
				{
                    maxHeight = textureRect.height;
				}

				// Uses the width of the thumbnail just placed as an estimate of the next one's, so
				// a row can end a little short or a little over.
				if (textureRect.x + textureRect.width > maxWidth)
				{
					textureRect.x = 0;
					textureRect.y += maxHeight + margin;
					maxHeight = 0;
				}
			}

            // Adds the last row, which the loop has not closed, so y becomes the full height.
            textureRect.y += maxHeight + margin;
            return textureRect;
		}

		protected override void HandleMouseEvents(Rect area)
		{
			if (!EditorManager.Instance.IsCtrl)
			{
                mousePos = Pixelation.Instance.EditorCursorPosition;
			    dragTextureOffset = textureOffset;

				if (snapToGrid)
				{
					// Shifts the snapped point so that brushes whose size is an odd multiple of 8
					// stay aligned. For size 24, gridSizeHalf is 8 and offset is -4, so the
					// rounded tile point moves by +4; for multiples of 16 the offset is 0.
					int gridSizeHalf = (size / 16) * 8;
					int offset = gridSizeHalf - size / 2;

                    mousePos.x = Mathf.Round(mousePos.x / tileSize) * tileSize - offset;
                    mousePos.y = Mathf.Round(mousePos.y / tileSize) * tileSize - offset;
				}
			}

			// The middle button picks the texture under the cursor instead of painting.
			if (Event.current.type == EventType.MouseDown && Event.current.button == 2)
			{
				PickSprite(mousePos);
			}
			else
			{
				if (drawingMode == DrawingMode.DECAL)
				{
					Sprite texture = textures[currentTexture];

					decalBrush.transform.position = mousePos;
					decalBrush.sprite = texture;

					decalBrush.gameObject.SetActive(true);
					textureBrush.gameObject.SetActive(false);
				}
				else
				{
					int x = (int)mousePos.x;
					int y = (int)mousePos.y;
					
					textureBrush.transform.position = new Vector2(x, y);
					textureBrush.material.SetTexture("_MainTex", mappedTexture);
					// The UV offset starts at the brush's left/top pixel, less textureOffset, in
					// texture units; the scale is size over texture size. The y scale and the
					// local scale are both negated to flip the quad, so the preview lines up with
					// the pixels DrawLevelTexture writes.
					textureBrush.material.SetTextureOffset("_MainTex", new Vector2((x - size / 2 - textureOffset.x) / mappedTexture.width, (y + size / 2 - textureOffset.y) / mappedTexture.height));
					textureBrush.material.SetTextureScale("_MainTex", new Vector2((float)size / mappedTexture.width, -(float)size / mappedTexture.height));
					textureBrush.transform.localScale = new Vector2(size, -size);

					decalBrush.gameObject.SetActive(false);
					textureBrush.gameObject.SetActive(true);
				}

                // Paints on a left press or drag, or while the camera moves with the left button
                // held, but not over the panel area or a menu, nor while Ctrl is held.
                if ((Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseDrag ||
                    (EditorManager.Instance.IsCameraMoved && Input.GetKey(KeyCode.Mouse0))) &&
                    !area.Contains(Event.current.mousePosition) && !EditorManager.Instance.IsPositionOnMenu(Event.current.mousePosition) &&
                    !EditorManager.Instance.IsCtrl && Event.current.button == 0)
				{
					switch (drawingMode)
					{
                        case DrawingMode.TEXTURE: DrawLevelTexture(mousePos, size / 2); SaveUndoOnMouseUp("Texture changed."); break;
						case DrawingMode.DECAL: DrawDecoration(mousePos); SaveUndoOnMouseUp("Decal painted."); break;
						case DrawingMode.RESET_ALPHA: ResetAlpha(mousePos, size / 2); SaveUndoOnMouseUp("Alpha reset."); break;
					}
				}
			}

			// Ctrl-drag moves the texture offset by the cursor delta from the frozen mousePos,
			// wrapped into [0, maxOffset): a snapshot of 28 plus a delta of 8 gives Repeat(36, 32)
			// = 4.
			if (EditorManager.Instance.IsCtrl && Event.current.button == 0 && Event.current.type == EventType.MouseDrag)
			{
			    Vector2 delta = Pixelation.Instance.EditorCursorPosition - mousePos;

			    if (snapToGrid)
			    {
			        delta = MathExt.SnapToGrid(delta, 8);
			    }
                
                textureOffset.x = Mathf.Repeat((int)(dragTextureOffset.x + delta.x), maxOffset);
                textureOffset.y = Mathf.Repeat((int)(dragTextureOffset.y + delta.y), maxOffset);
			}

		    if (Event.current.type == EventType.ScrollWheel)
		    {
			    // Each wheel notch changes the size by 8 whatever its magnitude; scrolling with a
			    // negative delta.y grows the brush.
			    size = (int)Mathf.Clamp(size - Mathf.Sign(Event.current.delta.y) * 8, 8, maxSize);
		    }
		}

		/// <summary>
		/// Asks the layer for the source pixel under the cursor, with y shifted by the layer
		/// height, then selects the first sprite in textures whose atlas rectangle contains it.
		/// Nothing changes if none does.
		/// </summary>
		private void PickSprite(Vector2 mousePos)
		{
			int x, y;
			this.visualLevelLayer.GetPixelCoords((int)mousePos.x, (int)mousePos.y + visualLevelLayer.TotalHeight, out x, out y);
            Vector2 targetPixel = new Vector2(x, y);
			
			for (int i = 0; i < textures.Length; i++)
			{
				if (textures[i].textureRect.Contains(targetPixel))
				{
					ChooseTexture(i);
					break;
				}
			}
		}

		/// <summary>
		/// Visits a square of 2 * size pixels around position. Each pixel is filtered by the blend,
		/// sampled from the tiled texture, and optionally restricted to edges or swapped for an
		/// outline pixel before PutPixel.
		/// </summary>
		private void DrawLevelTexture(Vector2 position, int size)
		{
            Sprite texture = textures[currentTexture];
            Sprite outline = textures[currentOutline];
			Rect rect = texture.textureRect;
			Rect outlineRect = outline.textureRect;

			int ox = (int)position.x;
			int oy = (int)position.y;
			int x = 0;
			int y = 0;
			int width = (int)rect.width;
			int height;

			for (int i = -size; i < size; ++i)
			{
				for (int j = -size; j < size; ++j)
				{
					Vector2 localPos = new Vector2(i, j);
					if (currentBlending.func(localPos * (1.0f / size), size) < 1)
					{
						continue;
					}
					
					int textX = (int)rect.x;
					int textY = (int)rect.y;
					height = (int)rect.height;

					// The maxOffset terms cancel, leaving |i + ox - offset.x| % width. For ox 100,
					// i -8, offset 4 and width 32, that is 88 % 32 = 24.
					x = Mathf.Abs(i + ox - (int)(textureOffset.x - maxOffset) - maxOffset) % width;
					y = Mathf.Abs(j + oy - (int)(textureOffset.y - 1)) % height;

                    // Only texels with nonzero alpha are painted, so transparent parts of the
                    // texture leave the layer untouched.
                    bool pixel = textureColors[x + y * width].a > 0;

					if (drawEdges && drawingMode != DrawingMode.DECAL)
                    {
                        // With edges on, only pixels within edgeSize of a spot outside the
                        // obstacle mask keep their texel.
                        pixel = pixel && IsEdge(localPos + new Vector2(ox, oy));

                        Vector2 normal = GetEdgeNormal(localPos + new Vector2(ox, oy));
                        if (canDrawEdgesLighting && (normal.x != 0.0f || normal.y != 0.0f))
                        {
                            x = Mathf.Abs(i + ox) % (int)outlineRect.width;
                            y = Mathf.Abs(j + oy + 1) % (int)outlineRect.height;

                            textX = (int)outlineRect.x;
                            textY = (int)outlineRect.y;
                            height = (int)outlineRect.height;

                            // Turns the normal's angle into a frame of an eight-wide outline
                            // strip. For the normals GetEdgeNormal returns, the index runs from 1
                            // to 8: (0,-1) gives 2, (1,0) gives 4, (0,1) gives 6 and (-1,0) gives
                            // 8, since atan2 returns pi there.
                            int index = Mathf.RoundToInt(8 * (Mathf.Atan2(normal.y, normal.x) / (2 * Mathf.PI) + 0.5f));
                            x += (int)outlineRect.width * index;
                        }
                        else if (drawOnlyEdgesLighting)
                        {
                            pixel = false;
                        }
					}

					if (pixel)
					{
						// The row is flipped inside the source rectangle, so y counts from the
						// other edge of the texture or outline frame.
						visualLevelLayer.PutPixel(localPos + new Vector2(ox, oy), textX + x, textY + height - 1 - y);
					}
				}
			}
		}

        /// <summary>
        /// Shifts the stamp by (width / 2, height / 2 - height) with integer division: a 17x10
        /// sprite is placed at position + (8, -5).
        /// </summary>
        private void DrawDecoration(Vector2 position)
		{
			Sprite texture = textures[currentTexture];
            int width = (int)texture.textureRect.width;
            int height = (int)texture.textureRect.height;

            visualLevelLayer.DrawSprite(texture, textureColors, position + new Vector2(width / 2, height / 2 - height), 0.0f);
		}

		/// <summary>
		/// Steps by tileSize over the brush square, so UpdateTile is called once per tile rather
		/// than per pixel. A 64-pixel brush with 8-pixel tiles makes 8 x 8 = 64 calls.
		/// </summary>
		private void ResetAlpha(Vector2 position, int size)
		{
			int ox = (int)position.x;
			int oy = (int)position.y;

			for (int i = -size; i < size; i += tileSize)
			{
                for (int j = -size; j < size; j += tileSize)
				{
                    int x = i + ox;
                    int y = j + oy;

                    visualLevelLayer.UpdateTile(new Vector2(x, y), true);
				}
			}
		}

		static private int[,] edgeWindow;
        static private int edgeWindowPoints;
		/// <summary>
		/// True as soon as any of the eight samples at distance edgeSize falls outside the mask.
		/// Diagonal samples lie edgeSize times the square root of 2 away.
		/// </summary>
		private bool IsEdge(Vector2 vec)
		{
			for (int i = 0; i < edgeWindowPoints; ++i)
			{
                int x = edgeWindow[i, 0];
			    int y = edgeWindow[i, 1];
				if (visualLevelLayer.CheckMask(vec + new Vector2(x, y) * edgeSize, obstacleMask) == false)
				{
					return true;
				}
			}

			return false;
		}

    	/// <summary>
    	/// Returns zero when the point itself is outside the mask. Otherwise the vector points away
    	/// from the open neighbours: an open pixel at +x gives (-1,0), and an open pixel below
    	/// gives (0,1). Pairs of open sides are checked first, then single sides in the order
    	/// bottom, top, +x, -x, then the diagonals. The first match wins, so a corner overrides a
    	/// side.
    	/// </summary>
    	private Vector2 GetEdgeNormal(Vector2 vec)
        {
            bool isThis = visualLevelLayer.CheckMask(vec, obstacleMask);
            if (!isThis)
            {
                return Vector2.zero;
            }

            bool left = !visualLevelLayer.CheckMask(vec + new Vector2(1, 0), obstacleMask);
            bool bottom = !visualLevelLayer.CheckMask(vec + new Vector2(0, -1), obstacleMask);
            bool right  = !visualLevelLayer.CheckMask(vec + new Vector2(-1, 0), obstacleMask);
            bool top  = !visualLevelLayer.CheckMask(vec + new Vector2(0, 1), obstacleMask);

            bool leftBottom = !visualLevelLayer.CheckMask(vec + new Vector2(1, -1), obstacleMask);
            bool rightBottom = !visualLevelLayer.CheckMask(vec + new Vector2(-1, -1), obstacleMask);
            bool leftTop = !visualLevelLayer.CheckMask(vec + new Vector2(1, 1), obstacleMask);
            bool rightTop = !visualLevelLayer.CheckMask(vec + new Vector2(-1, 1), obstacleMask);

            if (left && bottom)
            {
                return new Vector2(-1, 1);
            }

            if (right && bottom)
            {
                return new Vector2(1, 1);
            }

            if (left && top)
            {
                return new Vector2(-1, -1);
            }

            if (right && top)
            {
                return new Vector2(1, -1);
            }

            if (bottom)
            {
                return new Vector2(0, 1);
            }

            if (top)
            {
                return new Vector2(0, -1);
            }

            if (left)
            {
                return new Vector2(-1, 0);
            }

            if (right)
            {
                return new Vector2(1, 0);
            }

            if (leftBottom)
            {
                return new Vector2(-1, 1);
            }

            if (rightBottom)
            {
                return new Vector2(1, 1);
            }

            if (leftTop)
            {
                return new Vector2(-1, -1);
            }

            if (rightTop)
            {
                return new Vector2(1, -1);
            }

            return Vector2.zero;
        }
    }
}
