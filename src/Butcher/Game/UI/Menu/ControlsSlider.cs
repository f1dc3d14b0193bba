/*
 * Shows only the page at the given index; an out-of-range index hides every page.
 */
using Butcher;
using UnityEngine;

namespace Butcher.Game.UI.Menu
{
	public class ControlsSlider : MonoBehaviour
	{
		[SerializeField]
		private GameObject[] pages;

		public void ShowPage(int index)
		{
			for (int i=0; i<this.pages.Length; ++i)
			{
				this.pages[i].SetActive(index == i);
			}
		}
	}
}
