/*
 * Builds a vertical chain of skull images from the saved skull count. Only skulls numbered from
 * `from` up to, but not including, min(to, count) are drawn, alternating left and right with a
 * small fixed jitter, and the chain is resized to match.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Game.UI.Menu
{
	public class SkullChain : MonoBehaviour
	{
		const int verticalSeparation = 16;
		const int horizontalSeparation = 8;
		const int maxRandom = 2;
		
		[SerializeField]
		private int from;
		[SerializeField]
		private int to = 40;
		[SerializeField]
		private int initialHeight;
		
		[SerializeField]
		private RectTransform chain;
		
		[SerializeField]
		private Image skullPrefab;
		
		[SerializeField]
		private Transform skullContainer;
		
		[SerializeField]
		private Sprite[] skullVariants;

		public void UpdateSkulls()
		{
			for (int icc = skullContainer.childCount; icc>0; icc--) {
				// Child 0 is always the one removed, because DestroyImmediate removes it at once
				// and shifts the remaining children down.
				DestroyImmediate(skullContainer.GetChild(0).gameObject);
			}

			int skulls = SaveGame.saveData.GetSkullsAmount();
			if(skulls > from)
			{
				int localFrom = from;
				int localTo = Mathf.Min(to, skulls);
				for (int i = localFrom; i < localTo; i++) {

					Image skull = Instantiate(skullPrefab);

					int skullNumber = i - localFrom;
					if(skullVariants.Length > 0) {
						skull.sprite = skullVariants[i%skullVariants.Length];
					}
					// Even i gives -1 (left) and odd i gives +1 (right).
					int side = 2*(i%2)-1;
					// The jitter comes from cos and sin of the index, so it stays within ±2 and is
					// the same on every rebuild.
					Vector2 noise = new Vector2(Mathf.Cos(i*6301)*maxRandom, Mathf.Sin(i*7901)*maxRandom);

					skull.transform.SetParent(skullContainer, false);
					skull.transform.localPosition = new Vector3(horizontalSeparation*side+noise.x, verticalSeparation*skullNumber + noise.y);
				}
				
				// For example, with from 0 and 5 skulls the height is initialHeight + 4*16.
				chain.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, initialHeight + (localTo - localFrom - 1) * verticalSeparation);
			}
			else {
				chain.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, initialHeight);
			}
		}
	}
}
