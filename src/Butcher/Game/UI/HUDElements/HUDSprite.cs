/*
 * Shows one sprite from a list on an Image. The sprite is chosen by the value or, with
 * valueFromIndex, by the slot index when the value is nonzero. The image starts hidden and hides
 * again for a negative choice or a null slot.
 */
using Butcher;
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Game.UI.HUDElements
{
	public class HUDSprite : HUDValue
	{
		public Sprite[] sprites;
		public bool valueFromIndex;
		private Image guiImage;

		private void Awake()
		{
			this.guiImage = this.GetComponent<Image>();
			this.guiImage.enabled = false;
		}

		private void UpdateVal(int value)
		{
			// Indices wrap using the C# remainder: with three sprites, 5 shows sprites[2] and -1
			// stays -1 and hides, but -3 gives 0 and shows sprites[0].
			value %= sprites.Length;
			if (value < 0)
			{
				this.guiImage.enabled = false;
				return;
			}
			if (sprites[value] != null)
			{
				this.guiImage.enabled = true;
				this.guiImage.sprite = sprites[value];
			}
			else
			{
				this.guiImage.enabled = false;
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
