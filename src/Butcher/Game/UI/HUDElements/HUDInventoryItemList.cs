/*
 * Routes inventory updates to per-item HUD elements. Awake groups the configured entries by
 * InventoryItem. SetValue treats the slot index as the item id and forwards the value to each
 * entry for that item. When a HUDColor is set, it also recolors the entries that opt in, using one
 * color level per update shared by all of that item's entries.
 */
using Butcher;
using Butcher.Game.Components;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Game.UI.HUDElements
{
	public class HUDInventoryItemList : HUDValue
	{
		[Serializable]
		public class InventoryItemConfig
		{
			public InventoryItem item;
			public HUDValue value;
			public bool applyColor;
		}

		private class Entry
		{
			public HUDValue value;
			public bool applyColor;
			public Graphic graphic;
		}

		[SerializeField]
		private InventoryItemConfig[] config;
		[SerializeField]
		private HUDColor color;

		/// <summary>
		/// One item may map to several entries, and each entry keeps its own Graphic for
		/// recoloring.
		/// </summary>
		private Dictionary<InventoryItem, List<Entry>> itemToValue = new Dictionary<InventoryItem, List<Entry>>();
		
		private void Awake()
		{
			for (int i=0; i<config.Length; ++i)
			{
				InventoryItemConfig cfg = config[i];

				List<Entry> list;
				// The Graphic is fetched once here from the target element's GameObject, not on
				// each update.
				Entry entry = new Entry
				{
					value = cfg.value,
					applyColor = cfg.applyColor,
					graphic = cfg.value.GetComponent<Graphic>()
				};

				if (itemToValue.TryGetValue(cfg.item, out list))
				{
					list.Add(entry);
				}
				else
				{
					List<Entry> newList = new List<Entry>();
					newList.Add(entry);
					itemToValue.Add(cfg.item, newList);
				}
			}
		}

		public override void SetValue(int index, float value)
		{
			// Example: index 3 is cast to the InventoryItem whose value is 3; items with no
			// configured entries are ignored.
			InventoryItem item = (InventoryItem)index;
			List<Entry> entries;
			if (itemToValue.TryGetValue(item, out entries))
			{
				if (entries == null)
				{
					return;
				}

				HUDColor.ColorLevel colorLvl = null;
				if (color != null)
				{
					colorLvl = color.FindThreshold(value);
				}

				for (int i=0; i<entries.Count; ++i)
				{
					Entry entry = entries[i];

					entry.value.SetValue(index, value);

					// Entries without applyColor still receive the value but keep their own color;
					// when FindThreshold yields null, no entry is recolored.
					if (colorLvl != null && entry.applyColor)
					{
						entry.graphic.color = colorLvl.color;
					}
				}
			}
		}

		public override void SetValue(int index, string value)
		{
			int intVal;
			if (int.TryParse(value, out intVal))
			{
				// Numeric text goes through the float path, and non-numeric text is dropped
				// silently.
				SetValue(index, intVal);
			}
		}
	}
}
