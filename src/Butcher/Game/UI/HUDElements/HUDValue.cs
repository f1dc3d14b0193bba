/*
 * Base contract for HUD elements: an optional Reset plus numeric and text SetValue overloads, each
 * receiving a slot index.
 */
using Butcher;
using UnityEngine;

namespace Butcher.Game.UI.HUDElements
{
	public abstract class HUDValue : MonoBehaviour
	{
		public virtual void Reset()
		{
		}

		public abstract void SetValue(int index, float value);

		public abstract void SetValue(int index, string value);
	}
}
