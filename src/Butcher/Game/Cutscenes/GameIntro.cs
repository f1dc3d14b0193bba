using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Common;

namespace Butcher.Game.Cutscenes
{
    public class GameIntro : MonoBehaviour
    {
        private void OnCutsceneRun()
        {
            GameManager.Instance.State = GameState.GAME_INTRO;
            GameManager.EndBeforeGameFix();
            MusicSystem.Instance.Play("menu/game_intro");
            StartCoroutine(Cutscene());
        }

        private void OnCutsceneStop()
        {
            GameManager.Instance.StartGame("gate1", 0L);
        }

        private IEnumerator Cutscene()
        {
            CameraUtils.Pixelation.Instance.RunDoomEffect();
            yield return StartCoroutine(Utils.WaitForSecondsOrKey(35f));
            GetComponent<Cutscene>().Stop();
        }
    }

}
