/*
 * Each frame, in edit mode too, sets every listed transform's local z rotation to angle rounded to
 * the nearest half degree.
 */
using UnityEngine;

namespace Butcher.Game.Cutscenes {
	[ExecuteInEditMode]
	public class SpaceStation : MonoBehaviour {
		[SerializeField]private Transform[] rotatingTransforms;
		public float angle;
		
		void LateUpdate () {
			if(rotatingTransforms != null){
				for(int i = 0 ; i < rotatingTransforms.Length ; i++){
					// Example: angle 10.3 doubles to 20.6, rounds to 21 and halves to 10.5
					// degrees.
					rotatingTransforms[i].localRotation = Quaternion.Euler(0, 0, Mathf.RoundToInt(this.angle*2)*0.5f);
				}	
			}
		}
	}
}
