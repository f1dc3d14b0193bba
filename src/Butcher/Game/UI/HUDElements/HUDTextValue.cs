/*
 * Writes numbers into a UI Text after scaling by multiplier, capping at max, rounding up and
 * left-padding with zeroes to compensateZeroes digits. Strings bypass all of this and are shown as
 * given.
 */
using Butcher;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Game.UI.HUDElements
{
	public class HUDTextValue : HUDValue
	{
		private Text text;
		[SerializeField]
		private int compensateZeroes = 3;
		[SerializeField]
		private float multiplier = 1f;
		[SerializeField]
		private float max = float.PositiveInfinity;

		/// <summary>
		/// Built in Awake; with the default width of 3 these are "000" and "999".
		/// </summary>
		private string zeroesText = string.Empty;
		private string maxText = string.Empty;

		private void Awake()
		{
			if (this.compensateZeroes > 0)
			{
				StringBuilder zeroes = new StringBuilder();
				StringBuilder maxZeroes = new StringBuilder();
				for (int i=0; i<this.compensateZeroes; ++i)
				{
					zeroes.Append("0");
					maxZeroes.Append("9");
				}

				this.zeroesText = zeroes.ToString();
				this.maxText = maxZeroes.ToString();
			}
		}

		private void UpdateVal(int value)
		{
			// The Text is fetched on first use instead of in Awake.
			if (this.text == null)
			{
				this.text = this.GetComponent<Text>();
			}

			// Negatives are clamped to 0 before formatting.
			int val = Mathf.Max(0, value);

			if (compensateZeroes > 0)
			{
				int padding = 0;
				string strVal = Mathf.Abs(val).ToString();
				padding = this.compensateZeroes - strVal.Length;

				// A number wider than the field shows as all nines: 12345 at width 3 displays
				// "999", while 42 gets padding 1 and displays "042".
				if (padding < 0)
				{
					strVal = maxText;
					padding = 0;
				}

				string str = this.zeroesText.Substring(0, padding) + strVal;

				this.text.text = val < 0 ? "-" + str : str;
			}
			else
			{
				this.text.text = val.ToString();
			}
		}

		public override void SetValue(int index, float value)
		{
			// Example: 2.1 with multiplier 1 rounds up to 3; max is applied before rounding.
			this.UpdateVal(Mathf.CeilToInt(Mathf.Min(this.max, value * this.multiplier)));
		}

		public override void SetValue(int index, string value)
		{
			if (this.text == null)
			{
				this.text = this.GetComponent<Text>();
			}

			this.text.text = value;
		}
	}
}
