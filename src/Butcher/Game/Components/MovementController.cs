/*
 * Base class for movement sources. A subclass fills the shared Feed of intent flags and aim, and
 * components such as Jetpack read those values every frame.
 */
using Butcher.Core;
using UnityEngine;
namespace Butcher.Game.Components
{
	public abstract class MovementController : PausableMonoBehaviour
	{
		public class Feed
		{
			public bool moveLeft;

			public bool moveRight;

			public bool dashLeft;

			public bool dashRight;

			public bool run;

			public bool jump;

			public bool jumpOff;

			public bool shoot;

			public bool isAbsoluteAim;

			public bool interact;

			public bool melee;

			/// <summary>
			/// Aim direction or target; isAbsoluteAim says which way it is meant.
			/// </summary>
			public Vector2 aim = Vector2.zero;
		}

		public Feed feed = new Feed();

		[HideInInspector]
		public bool canTurnOff = true;

		public abstract void Update();

		public abstract void UpdateAim();
	}
}
