/*
 * Dispatches each update to the child element stored at the slot index, passing the same index
 * along; out-of-range indices and empty slots are ignored.
 */
using UnityEngine;

namespace Butcher.Game.UI.HUDElements
{
	public class HUDList : HUDValue
	{
		public HUDValue[] values;

		public override void SetValue(int index, float value)
		{
			if (index < 0 || index >= values.Length)
			{
				return;
			}

			if (values[index] != null)
			{
				values[index].SetValue(index, value);
			}
		}

		public override void SetValue(int index, string value)
		{
			if (index < 0 || index >= values.Length)
			{
				return;
			}

			if (values[index] != null)
			{
				values[index].SetValue(index, value);
			}
		}
	}
}
