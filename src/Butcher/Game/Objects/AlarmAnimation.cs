using Butcher.Game.Components;
using UnityEngine;

namespace Butcher.Game.Objects
{
	public class AlarmAnimation : MonoBehaviour
	{
		[SerializeField]
		private SpriteAnimation spriteAnimation;
		[SerializeField]
		private Sprite[] lightSprites;
		[SerializeField]
		private Light2D light;

		[SerializeField]
		private SpriteRenderer lightRenderer;

		// Use this for initialization
		void Start ()
		{
		}
		
		// Update is called once per frame
		void Update ()
		{
			// lightSprites needs an entry for every animation frame, or indexing throws.
			lightRenderer.sprite = lightSprites[spriteAnimation.animationFrame];
		}
	}
}
