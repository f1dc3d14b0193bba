/*
 * Shows or hides its own GameObject by comparing each incoming HUD value against one or two
 * configured thresholds. SetValue either tests the value itself or, when valueFromIndex is set,
 * tests the slot index and then enables only for a nonzero value. The string overload parses an
 * integer and always tests it directly. TestCondition first forces a hide when the difficulty gate
 * is on and the saved story difficulty reaches disableOndifficulty.
 */
using Butcher;
using UnityEngine;

namespace Butcher.Game.UI.HUDElements
{
	public class HUDEnableObject : HUDValue
	{
		public enum Comparison
		{
			EQUAL,
			LESS,
			GREATER,
			LEQUAL,
			GEQUAL,
			NEQUAL,
			/// <summary>
			/// Range kinds use enableOnValue as the lower bound and enableOnValue2 as the upper
			/// bound; the EQ variants include the bounds.
			/// </summary>
			RANGE_BETWEEN,
			RANGE_OUTSIDE,
			RANGE_BETWEEN_EQ,
			RANGE_OUTSIDE_EQ
		}

		[SerializeField]
		private Comparison enableCondition;
		[SerializeField]
		private float enableOnValue = 1f;
		[SerializeField]
		private float enableOnValue2 = 1f;
		[SerializeField]
		private bool canDisableOnDifficulty;
		[SerializeField]
		private Difficulty disableOndifficulty = Difficulty.IMPOSSIBLE;
		[SerializeField]
		private bool valueFromIndex;
		[SerializeField]
		private bool startDisabled;
		
		/// <summary>
		/// Reset only hides; it never re-enables, so an element left visible stays visible unless
		/// startDisabled is set.
		/// </summary>
		public override void Reset()
		{
			if (startDisabled)
			{
				this.gameObject.SetActive(false);
			}
		}

		private void UpdateVal(float value)
		{
			this.gameObject.SetActive(TestCondition(value));
		}

		public override void SetValue(int index, float value)
		{
			if (valueFromIndex)
			{
				if (TestCondition(index))
				{
					this.gameObject.SetActive(value != 0f);
				}
				else
				{
					this.gameObject.SetActive(false);
				}
				return;
			}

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

		private bool TestCondition(float value)
		{
			// Difficulties are compared by their integer values, so any difficulty declared at or
			// after disableOndifficulty forces false.
			if (canDisableOnDifficulty && (int)SaveGame.saveData.storyDifficulty >= (int)disableOndifficulty)
			{
				return false;
			}

			switch (enableCondition)
			{
				case Comparison.LESS:
					return value < enableOnValue;
				case Comparison.GREATER:
					return value > enableOnValue;
				case Comparison.LEQUAL:
					return value <= enableOnValue;
				case Comparison.GEQUAL:
					return value >= enableOnValue;
				case Comparison.NEQUAL:
					return value != enableOnValue;
				case Comparison.RANGE_BETWEEN:
					// Example with bounds 1 and 5: a value of 5 fails RANGE_BETWEEN, passes
					// RANGE_BETWEEN_EQ, and also passes RANGE_OUTSIDE_EQ.
					return value > enableOnValue && value < enableOnValue2;
				case Comparison.RANGE_BETWEEN_EQ:
					return value >= enableOnValue && value <= enableOnValue2;
				case Comparison.RANGE_OUTSIDE:
					return value < enableOnValue || value > enableOnValue2;
				case Comparison.RANGE_OUTSIDE_EQ:
					return value <= enableOnValue || value >= enableOnValue2;
			}

			// EQUAL has no case of its own and lands here, as would any unlisted enum value.
			return enableOnValue == value;
		}
	}
}
