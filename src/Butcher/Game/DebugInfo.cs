/*
 * Shows an on-screen debug panel. Update adds each frame's FPS, from stopwatch ticks, to a running
 * sum; a coroutine then writes the average, memory use, cursor mode, save context and level and
 * game times every quarter second and resets the sum. LateUpdate keeps the panel at the top-left
 * corner of the pixel view.
 */
using System.Collections;
using Butcher.CameraUtils;
using System.Diagnostics;
using UnityEngine;
using UnityShared.Common;
using UnityShared.Input;
using UnityEngine.UI;
using Butcher.Game.Level;


namespace Butcher.Game
{

public class DebugInfo : MonoBehaviour
{
	[SerializeField]
	Text fps;
	[SerializeField]
	Text memAllocated;
	[SerializeField]
	Text memReserved;
	[SerializeField]
	Text hardwareCursor;
	[SerializeField]
	Text canSave;
	[SerializeField]
	Text levelTime;
	[SerializeField]
	Text gameTime;
	
	Stopwatch stopwatch;
	long oldTicks;
	int measurements;
	double averageFPS;
	
	/// <summary>
	/// One cached wait object, reused on every loop pass.
	/// </summary>
	WaitForSeconds updateInterval = new WaitForSeconds(0.25f);

	void OnDisable()
	{
		stopwatch.Stop();
		StopAllCoroutines();
	}
	
	void OnEnable()
	{
		stopwatch = Stopwatch.StartNew();
		oldTicks = stopwatch.ElapsedTicks;
		StartCoroutine(UpdateInfo());
	}

	IEnumerator UpdateInfo()
	{
		while(true)
		{
			// Average over the frames since the last refresh; 15 frames summing to 900 show
			// "60.00", and no frames shows "N/A".
			fps.text = (measurements > 0) ? (averageFPS / measurements).ToString("0.00") : "N/A";
			measurements = 0;
			averageFPS = 0;
			
			memAllocated.text = (UnityEngine.Profiler.GetTotalAllocatedMemory() / (1024 * 1024)).ToString();
			// Counts reserved plus unused reserved memory, in whole megabytes.
			memReserved.text = ((UnityEngine.Profiler.GetTotalReservedMemory()+UnityEngine.Profiler.GetTotalUnusedReservedMemory()) / (1024 * 1024)).ToString();
			
			hardwareCursor.text = GameInput.IsHardwareCursor.ToString();
			
			canSave.text = SaveGame.GetContextMode().ToString();
			
			if (ScriptEnvironment.CurrentLevel != null)
				levelTime.text = Utils.FormatTime(ScriptEnvironment.CurrentLevel.GetLevelTime());
			else
				levelTime.text = "-";

			// Game time is divided by 1000 before formatting.
			gameTime.text = Utils.FormatTime(GameManager.Instance.ElapsedGameTime() / 1000f);

			yield return updateInterval;
		}
	}


	
	void Update()
	{
		// Tick frequency over the ticks since the last frame gives the frame rate; 10,000,000
		// ticks per second over 166,667 ticks is about 60.
		double currentFPS = (double)System.Diagnostics.Stopwatch.Frequency/(stopwatch.ElapsedTicks-oldTicks);
		oldTicks = stopwatch.ElapsedTicks;
		
		averageFPS += currentFPS;
		measurements++;
	}
	
	void LateUpdate()
	{
		Vector3 p = transform.position;
		Vector3 vpos = SideScroller.Instance.transform.position;
		int vw = Pixelation.Instance.pixelWidth;
		int vh = Pixelation.Instance.pixelHeight;
		// Integer halves of the pixel size put the panel at the view's left edge and top edge.
		p.x = vpos.x - vw/2;
		p.y = vpos.y + vh/2;
		
		transform.position = p;
	}
}

}
