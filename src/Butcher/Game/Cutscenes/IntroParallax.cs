/*
 * Makes this object follow another for a parallax effect. By default it copies the other's local
 * rotation. Otherwise it moves by amount times the other's displacement since Start, so -0.1 moves
 * it a tenth as far in the opposite direction.
 */
using UnityEngine;

namespace Butcher.Game.Cutscenes {
	public class IntroParallax : MonoBehaviour{
		[SerializeField]private Transform parallaxedObject;
		private Vector3 originalPosition;
		private Vector3 originalOwnPosition;
		[SerializeField]private bool rotationalOnly = true;
		[SerializeField]private float amount = -0.1f;

		void Start(){
			originalPosition = parallaxedObject.transform.position;
			originalOwnPosition = transform.position;
		}

		void LateUpdate () {

			if(rotationalOnly){
				transform.localRotation = parallaxedObject.localRotation;
			}else{
				transform.position = originalOwnPosition + (parallaxedObject.position-originalPosition)*amount;
			}
		}
	}
}
