/*
 * Keeps a count for each InventoryItem in a fixed 32-slot array indexed by the enum value. Each
 * item has a cap taken from the serialized `amounts` config; items without config are capped at
 * int.MaxValue. The indexer clamps every write to the range from zero to the cap. `Items` copies
 * the whole array out and back in as a snapshot.
 */
using UnityEngine;
namespace Butcher.Game.Components
{
	public class Inventory : MonoBehaviour
	{
		[System.Serializable]
		public class AmountConfig
		{
			public InventoryItem item;

			public int max;
		}

		public const InventoryItem minAmmoType = InventoryItem.RIFLE_ROUND;

		public const InventoryItem maxAmmoType = InventoryItem.NAPALM;

		private const int maxItemTypes = 32;

		[SerializeField]
		private AmountConfig[] amounts;

		/// <summary>
		/// Every InventoryItem value used here must be below 32, or the array access throws.
		/// </summary>
		private int[] items = new int[maxItemTypes];

		private int[] maxAmounts = new int[maxItemTypes];

		private void Awake()
		{
			for (int i = 0; i < items.Length; i++)
			{
				items[i] = 0;
				maxAmounts[i] = int.MaxValue;
			}
			// If the same item is configured twice, the later entry's max wins.
			for (int j = 0; j < amounts.Length; j++)
			{
				AmountConfig amountConfig = amounts[j];
				maxAmounts[(int)amountConfig.item] = amountConfig.max;
			}
		}

		public int[] Items
		{
			get
			{
				int[] copy = new int[maxItemTypes];
				// A copy is returned so callers cannot change counts without going through the
				// clamping indexer.
				System.Array.Copy(items, copy, maxItemTypes);
				return copy;
			}
			set
			{
				// Only full 32-slot arrays are accepted, and their values are stored without
				// clamping to the caps.
				if (value.Length != maxItemTypes)
				{
					throw new System.Exception("This is not a valid item array!");
				}
				for (int i = 0; i < maxItemTypes; i++)
				{
					items[i] = value[i];
				}
			}
		}

		public bool IsMax(InventoryItem key)
		{
			int index = (int)key;
			return items[index] >= maxAmounts[index];
		}

		public int GetMax(InventoryItem key)
		{
			int index = (int)key;
			return maxAmounts[index];
		}

		public int this[InventoryItem key]
		{
			get
			{
				return items[(int)key];
			}
			set
			{
				int index = (int)key;
				// For example, with a max of 5, setting 7 stores 5 and setting -2 stores 0.
				items[index] = Mathf.Clamp(value, 0, maxAmounts[index]);
			}
		}

		public static string ItemToDisplayString(InventoryItem item)
		{
			switch (item)
			{
				case InventoryItem.BLUE_KEY: return "<color=#3582c3ff>Blue Keycard</color>";
				case InventoryItem.RED_KEY: return "<color=#d9412dff>Red Keycard</color>";
				case InventoryItem.GREEN_KEY: return "<color=#5dba25ff>Green Keycard</color>";
				case InventoryItem.YELLOW_KEY: return "<color=#d9ae1aff>Yellow Keycard</color>";
				case InventoryItem.VIOLET_KEY: return "<color=#f216efff>Violet Keycard</color>";
				// Only keycards have a label; every other item gets an empty string.
				default: return string.Empty;
			}
		}
	}
}
