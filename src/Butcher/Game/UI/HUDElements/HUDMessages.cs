/*
 * Shows a text message for a given number of seconds, then hides the whole GameObject when the
 * time runs out.
 */
using Butcher;
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Game.UI.HUDElements
{
	public class HUDMessages : MonoBehaviour
	{
		[SerializeField]
		private Text messageContainer;

		public void SetMessage(string message, float timeout)
		{
			// Toggling off and on reruns the enable handlers on this object and its children for
			// each new message.
			this.gameObject.SetActive(false);
			this.gameObject.SetActive(true);
			this.messageContainer.text = message;

			// Cancelling first gives a new message its full timeout, so the previous message's
			// timer cannot hide it early.
			this.CancelInvoke("HideMessage");
			this.Invoke("HideMessage", timeout);
		}

		private void HideMessage()
		{
			this.gameObject.SetActive(false);
		}
	}
}
