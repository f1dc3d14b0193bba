/*
 * Level-end statistics screen. Awake copies the current pixelated frame into a temporary render
 * texture as a frozen background, hides the stat rows, and tints the background from white toward
 * red over 60 frames. When the cutscene runs, the stat texts are filled in and the rows are
 * revealed one by one with sounds and music; each wait can be skipped by a key. Gate transitions
 * skip the display. Afterwards the Cutscene is stopped and the game returns to the main menu in
 * level-browser mode, or otherwise opens the level browser for nextLevel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Butcher;
using Butcher.Game.UI;
using Butcher.CameraUtils;
using UnityShared.Common;
using UnityShared.Sound;

namespace Butcher.Game.Cutscenes {
	public class Intermission : MonoBehaviour {
		[HideInInspector]public string nextLevel;
		[HideInInspector]public int killsStat;
		[HideInInspector]public int secretsStat;
		[HideInInspector]public int maxSecretsStat;
		[HideInInspector]public float timeStat;
		[HideInInspector]public float gameTimeStat;
		
		[SerializeField]private FMODAudioSource statsSounds;
		[SerializeField]private FMODAudioSource nextLevelSounds;
		
		[SerializeField]private RawImage background;
		[HideInInspector]public bool isGate;

		public GameObject levelCompleted;
		public Text kills;
		public Text time;
		public Text gameTime;
		public Text secrets;
		public float levelCompletedTime = 1.0f;
		public float statsTime = 1.0f;
		public float nextLevelDisplayTime = 1.0f;
		List<Text> stats;
		RenderTexture tempTexture;
		
		void Awake() {
			var outTexture = Pixelation.Instance.Texture;
			// A temporary texture must be handed back with ReleaseTemporary, which OnCutsceneStop
			// does.
			tempTexture = RenderTexture.GetTemporary(outTexture.width, outTexture.height, outTexture.depth);
			tempTexture.filterMode = FilterMode.Point;
			Graphics.Blit(outTexture, tempTexture);
			background.texture = tempTexture;
			// The material copy is owned by this object and destroyed in OnCutsceneStop.
			background.material = new Material(background.material);
			// The list order is the order in which the rows are revealed.
			stats = new List<Text>();
			stats.Add(kills);
			stats.Add(secrets);
			stats.Add(time);
			stats.Add(gameTime);
			levelCompleted.SetActive(true);
			for (int i = 0; i < stats.Count; i++) {
				// The parent of each text is hidden so that label and value appear together.
				stats[i].transform.parent.gameObject.SetActive(false);
			}
			StartCoroutine(GrayscaleSequence());
		}
		
		void OnCutsceneRun() {
			kills.text = killsStat.ToString();
			time.text = Utils.FormatTime(timeStat);
			secrets.text = Utils.FormatSecrets(secretsStat, maxSecretsStat);
			gameTime.text = Utils.FormatTime(gameTimeStat);
			StartCoroutine(StatsSequence());
		}
		
		void OnCutsceneStop() {
			Debug.Log("finish");
			Destroy(background.material);
			RenderTexture.ReleaseTemporary(tempTexture);
			tempTexture = null;
		}
		
		IEnumerator GrayscaleSequence() {
			var frame = new WaitForEndOfFrame();
			int max = 60 ;
			float speed = 1.0f / max ;
			Color startColor = Color.white;
			Color finalColor = new Color(1.0f, 0.0f, 0.0f);
			for (int i = 0; i < max; i++) {
				// progress reaches 59/60 at most, so the tint never quite reaches pure red; at i
				// 30 the color is (1, 0.5, 0.5).
				float progress = i * speed;
				background.color = Color.Lerp(startColor, finalColor, progress);
				yield return frame;
			}
		}
		
		IEnumerator StatsSequence() {
			GameManager.Instance.SetMenuGameView();
			HUD.HideAll();
			var ownCanvas = GetComponent<Canvas>();
			if (isGate) {
				ownCanvas.enabled = false;
			} else {
				ownCanvas.enabled = true;
				yield return new WaitForEndOfFrame();
				MusicSystem.Instance.Stop();
				MusicSystem.Instance.Play("menu/level_complete");
				nextLevelSounds.PlayOneShot(transform.position);
				yield return StartCoroutine(Utils.WaitForSecondsOrKey(levelCompletedTime));
				for (int i = 0; i < stats.Count; i++) {
					statsSounds.PlayOneShot(transform.position);
					stats[i].transform.parent.gameObject.SetActive(true);
					// The last row waits nextLevelDisplayTime and the others wait statsTime.
					yield return StartCoroutine(Utils.WaitForSecondsOrKey(i == (stats.Count-1) ? nextLevelDisplayTime : statsTime));
				}
				ownCanvas.enabled = false;
				nextLevelSounds.PlayOneShot(transform.position);
			}
			GetComponent<Cutscene>().Stop();
			if (SaveGame.GetContextMode() == SaveContextMode.LEVEL_BROWSER) {
				GameManager.Instance.State = GameState.MAIN_MENU;
			} else {
				GameManager.Instance.RunIntermissionLevelBrowser(nextLevel);
			}
		}
	}
}
