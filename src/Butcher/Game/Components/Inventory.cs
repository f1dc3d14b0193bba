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

		private int[] items = new int[32];

		private int[] maxAmounts = new int[32];

		private void Awake()
		{
			for (int i = 0; i < items.Length; i++)
			{
				items[i] = 0;
				maxAmounts[i] = int.MaxValue;
			}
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
				int[] array = new int[32];
				System.Array.Copy(items, array, 32);
				return array;
			}
			set
			{
				if (value.Length != 32)
				{
					throw new System.Exception("This is not a valid item array!");
				}
				for (int i = 0; i < 32; i++)
				{
					items[i] = value[i];
				}
			}
		}

		public bool IsMax(InventoryItem key)
		{
			int num = (int)key;
			return items[num] >= maxAmounts[num];
		}

		public int GetMax(InventoryItem key)
		{
			int num = (int)key;
			return maxAmounts[num];
		}

		public int this[InventoryItem key]
		{
			get
			{
				return items[(int)key];
			}
			set
			{
				int num = (int)key;
				items[num] = Mathf.Clamp(value, 0, maxAmounts[num]);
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
				default: return string.Empty;
			}
		}
	}
}
