/*
 * Passes a signal through unchanged, or when RectangleFunction is set turns ON into a square wave.
 * The wave is timed from ResetTimer.
 */
using UnityEngine;
using Butcher.Game.Level;

namespace Butcher.Game.Objects
{
	public class SignalModulator : MonoBehaviour
	{
		/// <summary>
		/// Rectangle function?
		/// </summary>
		[Spawner(false)]
		public bool RectangleFunction = false;
		
		[Spawner(0.5f)]
		public float DutyCycle;
		
		[Spawner(240)]
		public int PeriodFrames;
		
		[Spawner(0)]
		public int PeriodOffset = 0;
		
		private long resetOffset = 0;
		
		public void ResetTimer () {
			resetOffset = GameManager.LevelFrames;
		}
		
		public CircuitSignal ModulateInput (CircuitSignal input) {
			if(!RectangleFunction){
				return input;
			}
			if(input == CircuitSignal.OFF){
				return CircuitSignal.OFF;
			} else {
				// The phase counts frames since the reset plus PeriodOffset. With PeriodFrames 240
				// and DutyCycle 0.5, phases 0–119 are ON and 120–239 are OFF.
				bool overPeriod = (((GameManager.LevelFrames - resetOffset) + PeriodOffset) % PeriodFrames < (int)(PeriodFrames * DutyCycle));
				return overPeriod ? CircuitSignal.ON : CircuitSignal.OFF;
			}
		}
	}
}
