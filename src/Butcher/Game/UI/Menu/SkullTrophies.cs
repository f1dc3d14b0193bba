/*
 * Refreshes every assigned skull chain. maxSkulls is the total that LevelBrowser shows after the
 * collected count.
 */
using UnityEngine;

namespace Butcher.Game.UI.Menu
{
	public class SkullTrophies : MonoBehaviour
	{
		public const int maxSkulls = 35;

		[SerializeField]
		private SkullChain[] chains;

		public void UpdateSkulls()
		{
			for (int i = 0; i < chains.Length; i++) {
				chains[i].UpdateSkulls();
			}
		}
	}
}
