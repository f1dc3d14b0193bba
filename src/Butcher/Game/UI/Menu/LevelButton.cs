/*
 * Drives one level thumbnail button. Awake clones the background material so that the grayscale
 * and tint changes from IsCompleted and BlinkNextLevel affect only this button, and OnDestroy
 * frees the clone. On each enable, the skull row is rebuilt from the saved stats for levelName, so
 * levelName must be set first. BlinkNextLevel forces the completed look and flashes the next-level
 * marker until the button is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Butcher.Game.Level;

namespace Butcher.Game.UI.Menu
{
	public class LevelButton : MonoBehaviour
	{
		[SerializeField]
		private Image levelBackground;
		[SerializeField]
		private Text caption;
		[SerializeField]
		private GameObject nextLevel;

		[SerializeField]
		private Image frame;
		[SerializeField]
		public Color completedColor;
		[SerializeField]
		private Color notCompletedColor;

		[SerializeField]
		private GameObject skullContainer;
		[SerializeField]
		private RectTransform skullRect;
		[SerializeField]
		private Image[] skullBgs;
		[SerializeField]
		private Image[] skullIcons;


		private Coroutine nextLevelBlinkCoroutine = null;
		private Material ownMaterial;

		[HideInInspector]
		public string levelName = null;

		private bool isCompleted;

		public bool IsCompleted {
			get {
				return isCompleted;
			}
			set {
				isCompleted = value;
				// A completed level gets grayscale 0 with a white tint; otherwise it gets
				// grayscale 1 with a mid-grey tint that the caption also uses.
				ownMaterial.SetFloat( "_Grayscale", value ? 0 : 1 );
				var color = value ? Color.white : new Color(0.5f,0.5f,0.5f);
				ownMaterial.SetColor( "_Color", color );
				caption.color = color;
				frame.color = value ? completedColor : notCompletedColor;
			}
		}

		void OnDestroy()
		{
			Destroy( ownMaterial );
		}

		void Awake()
		{
			ownMaterial = new Material( levelBackground.material );
			levelBackground.material = ownMaterial;
		}

		void OnDisable()
		{
			if(nextLevelBlinkCoroutine != null) {
				StopCoroutine(nextLevelBlinkCoroutine);
				nextLevelBlinkCoroutine = null;
			}
			nextLevel.SetActive( false );
		}

		void OnEnable()
		{
			LevelStats stats = SaveGame.saveData.GetLevelStats(levelName);
			ShowSkulls( stats.secrets, stats.maxSecrets);
		}

		public void SetCaption(string caption)
		{
			this.caption.text = caption;
		}

		public void LoadThumbnail(string texture)
		{
			// Falls back to the default sprite when no thumbnail with that name loads.
			levelBackground.sprite = Resources.Load<Sprite>("Textures/LevelButtons/"+texture);
			if (levelBackground.sprite == null) {
				levelBackground.sprite = Resources.Load<Sprite>("Textures/LevelButtons/default");
			}
		}

		public void ShowSkulls(int skulls, int max)
		{
			// For example, with max 3 and skulls 1, three backgrounds and one icon are shown, and
			// the row is three background-sprite widths wide; skullBgs[0] must exist whenever max
			// > 0.
			if (max > 0) {
				skullContainer.SetActive(true);
				for (int i = 0; i < skullBgs.Length; i++) {
					skullBgs[i].gameObject.SetActive( i < max );
				}
				for (int i = 0; i < skullIcons.Length; i++) {
					skullIcons[i].gameObject.SetActive( i < skulls );
				}
				skullRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, skullBgs[0].sprite.rect.width*max);
			} else {
				skullContainer.SetActive(false);
			}
		}

		public void BlinkNextLevel()
		{
			// Stopping any running blink first prevents two coroutines from toggling the marker at
			// once.
			if(nextLevelBlinkCoroutine != null) {
				StopCoroutine(nextLevelBlinkCoroutine);
			}
			ownMaterial.SetFloat( "_Grayscale", 0f );
			ownMaterial.SetColor( "_Color", Color.white );
			caption.color = Color.white;
			frame.color = completedColor;
			nextLevelBlinkCoroutine = StartCoroutine(NextLevelBlink());
		}

		IEnumerator NextLevelBlink()
		{
			WaitForSeconds wait = new WaitForSeconds(0.3f);

			bool visible = true;
			// The skulls stay hidden until the next OnEnable calls ShowSkulls again.
			skullContainer.SetActive( false );
			// The loop never ends on its own; only OnDisable or a later BlinkNextLevel stops it,
			// and the marker toggles every 0.3 s.
			while(true)
			{
				nextLevel.SetActive( visible );
				visible = !visible;
				yield return wait;
			}
		}
	}
}
