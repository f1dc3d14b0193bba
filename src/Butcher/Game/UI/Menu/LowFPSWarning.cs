/*
 * Shows a blinking warning when the frame rate stays low. Each Update turns the stopwatch ticks
 * since the previous frame into an FPS value, shifts it into an 8-sample window and averages the
 * window. Any frame whose average reaches 59.9 resets the tolerance start time, so the warning
 * appears only after the average has stayed below that for more than 500 ms. OnEnable restarts
 * that timer.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;

namespace Butcher.Game.UI.Menu
{
	public class LowFPSWarning : MonoBehaviour
	{
		private const int maxToleranceS = 500;
		//A little lower than 60 to add a bit more tolerance.
		private const double acceptableFPS = 59.9f;
		//Needs to average its FPS through this number of frames.
		private const int maxData = 8;

		[SerializeField]
		private GameObject messageText;
		[SerializeField]
		private Image ownImage;

		private long oldTicks;
		private Stopwatch stopwatch = new Stopwatch();

		private long toleranceMS;
		
		double[] data = new double[maxData];

		void Awake()
		{
			ownImage = GetComponent<Image>();
			
			stopwatch.Start();
			oldTicks = stopwatch.ElapsedTicks;
			toleranceMS = stopwatch.ElapsedMilliseconds;
		}

		void OnEnable()
		{
			toleranceMS = stopwatch.ElapsedMilliseconds;
		}

		void Update()
		{
			double fps = Stopwatch.Frequency/(double)(stopwatch.ElapsedTicks-oldTicks);
			
			oldTicks = stopwatch.ElapsedTicks;
			
			double average = 0;
			double sample = 0;
			// Every entry moves down one slot, dropping the oldest, and the newest sample goes
			// into the last slot.
			for (int i = 0; i < maxData - 1; i++) {
				sample = data[i + 1];
				data[i] = sample;
				average += sample;
			}
			sample = fps;
			data[maxData - 1] = sample;
			average += sample;
			average /= maxData;

			bool valid = average < acceptableFPS;
			if(!valid)
			{
				toleranceMS = stopwatch.ElapsedMilliseconds;
			}
			bool isShowing = stopwatch.ElapsedMilliseconds - toleranceMS > maxToleranceS;
			ownImage.enabled = isShowing;
			if(isShowing)
			{
				// frameCount/4 alternates parity every 4 frames, so the text shows for 4 frames
				// and hides for 4.
				messageText.gameObject.SetActive( (Time.frameCount/4)%2 == 0 );
			}
			else
			{
				messageText.gameObject.SetActive( false );
			}
		}
	}
}
