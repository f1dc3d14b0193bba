/*
 * Keeps exactly one of the parts active, chosen by using the value as an index; values outside the
 * array leave the current selection untouched.
 */
using Butcher;
using UnityEngine;

namespace Butcher.Game.UI.HUDElements
{
	public class HUDGameObjectVariants : HUDValue
	{
		[SerializeField]
		private GameObject[] parts;

		private void UpdateVal(float value)
		{
			// The cast truncates toward zero: 2.7 selects parts[2], and -0.5 becomes 0 instead of
			// being rejected.
			int index = (int)value;
			if (index < 0 || index >= parts.Length)
			{
				return;
			}

			for (int i=0; i<parts.Length; ++i)
			{
				parts[i].SetActive(false);
			}

			parts[index].SetActive(true);
		}

		public override void SetValue(int index, float value)
		{
			UpdateVal(value);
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
