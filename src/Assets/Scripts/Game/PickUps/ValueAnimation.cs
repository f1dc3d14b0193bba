/*
 * Holds one pick-up's sprite frames, which pick-ups pass to SpriteAnimation.SetFrames.
 */
using UnityEngine;
using Butcher.Game.Components;

namespace Assets.Scripts.Game.PickUps
{
	[System.Serializable]
	public class ValueAnimation
	{
        public Sprite[] frames;
    }
}
