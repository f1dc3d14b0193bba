namespace Butcher.Game.Cutscenes
{
    using Butcher.CameraUtils;
    using Butcher.Game.Level;
    using UnityEngine;
    using Butcher.Core;

	public class Cutscene : MonoBehaviour 
	{
		public void Run()
		{
			LevelManager.Instance.CleanUp();
            LevelManager.Instance.gameObject.SetActive(false);
            isCutsceneActive = true;
            base.SendMessage("OnCutsceneRun", SendMessageOptions.DontRequireReceiver);
        }

		public static bool isCutsceneActive = false;
		public void Stop()
		{
			LevelManager.Instance.gameObject.SetActive (true);
            isCutsceneActive = false;
			base.SendMessage("OnCutsceneStop", SendMessageOptions.DontRequireReceiver);
			Destroy(gameObject);
		}

		public void Interrupt()
		{
            Destroy(gameObject);
		}

		private void LateUpdate()
		{
			Vector3 position = SideScroller.Instance.transform.position;
			transform.position = new Vector3 (position.x, position.y, transform.position.z);
		}
	}
}
