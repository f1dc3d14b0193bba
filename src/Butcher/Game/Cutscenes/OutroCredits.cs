/*
 * Credits cutscene. On run it sets the outro state and starts the credits music, then shows part1
 * for 12 s and part2 for 80 s, each cut short by a key. It then stops the Cutscene, whose stop
 * handler returns to the main menu.
 */
using UnityEngine;
using System.Collections;
using UnityShared.Common;

namespace Butcher.Game.Cutscenes {
	public class OutroCredits : MonoBehaviour {
		[SerializeField]private GameObject part1;
		[SerializeField]private GameObject part2;
		
		void OnCutsceneRun() {
			GameManager.EndBeforeGameFix();
			GameManager.Instance.State = GameState.OUTRO;
			MusicSystem.Instance.Play("menu/credits");
			StartCoroutine(Cutscene());
		}
		
		void OnCutsceneStop() {
			GameManager.Instance.State = GameState.MAIN_MENU;
		}
		
		IEnumerator Cutscene() {
			part1.SetActive(true);
			part2.SetActive(false);
			yield return StartCoroutine(Utils.WaitForSecondsOrKey(8+4));
			part1.SetActive(false);
			part2.SetActive(true);
			yield return StartCoroutine(Utils.WaitForSecondsOrKey(60+20));
			GetComponent<Cutscene>().Stop();
		}
	}
}
