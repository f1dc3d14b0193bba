/*
 * Keeps the wanted enabled state apart from Unity's enabled flag, so the component stays disabled
 * while GameManager reports a pause and gets its wanted state back afterwards.
 */
using UnityEngine;

using Butcher.Game;

namespace Butcher.Core
{
	public class PausableMonoBehaviour : MonoBehaviour {
		#region Member Variables
		bool isEnabled = true;
		#endregion
		#region Properties
		new public bool enabled {
			get { return isEnabled; }
			set
			{
				isEnabled = value;
				if(!GameManager.IsPaused)
					base.enabled = isEnabled;
				else
					base.enabled = false;
			}
		}
		#endregion
		#region Unity Methods
		// Use this for initialization
		void Start() {
			// Takes the inspector state as the wanted state before a pause can override it.
			isEnabled = base.enabled;
			if(GameManager.IsPaused)
				OnPauseGame();
		}

		#endregion
		#region Methods
		protected virtual void OnPauseGame() {
			// The getter of the hidden enabled property returns isEnabled, so the stored wanted
			// state is kept.
			isEnabled = enabled;
			base.enabled = false;
		}

		protected virtual void OnUnpauseGame() {
			base.enabled = isEnabled;
		}

		/// <summary>
		/// Receives the OnReset message sent by ObjectPool.Done and reapplies the wanted state,
		/// unless the game is paused.
		/// </summary>
		private void OnReset() {
            if (!GameManager.IsPaused) {
                base.enabled = isEnabled;
            }
            else {
				base.enabled = false;
			}
		}
		#endregion
	} // class
} // namespace
