/*
 * Plays one of several FMOD sound assets as a one-shot. The sound is picked by the value or, with
 * valueFromIndex, by the slot index when the value is nonzero.
 */
using Butcher;
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Game.UI.HUDElements
{
	public class HUDSound : HUDValue
	{
		public FMODAsset[] sounds;
		public bool valueFromIndex;
		private FMODAudioSource source;

		private void Awake()
		{
			this.source = this.GetComponent<FMODAudioSource>();
		}

		private void UpdateVal(int value)
		{
			// Out-of-range indices play nothing, including the -1 used for a zero value; null
			// slots play nothing either.
			if (value < 0 || value >= sounds.Length)
			{
				return;
			}
			if (sounds[value] != null)
			{
				this.source.Asset = sounds[value];
				this.source.PlayOneShot();
			}
		}

		public override void SetValue(int index, float value)
		{
			if (valueFromIndex)
			{
				UpdateVal(value != 0f ? index : -1);
			}
			else
			{
				UpdateVal((int)value);
			}
		}

		public override void SetValue(int index, string value)
		{
			int intVal;
			if (int.TryParse(value, out intVal))
			{
				UpdateVal(intVal);
			}
		}
	}
}
