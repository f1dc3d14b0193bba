/*
 * Pushes the public time value into the renderer's _CustomTime shader property through a
 * MaterialPropertyBlock every frame, in edit mode too, so it can be animated without changing the
 * shared material.
 */
using System;
using UnityEngine;

namespace Butcher.Game.Cutscenes {
	[ExecuteInEditMode]
	public class PaletteAnimation : MonoBehaviour {
		private Renderer paletteRenderer;
		private MaterialPropertyBlock block;
		
		public float time;

		private bool invalid;

		void Start () {
			Refresh();
			block.SetFloat("_CustomTime", time);
			paletteRenderer.SetPropertyBlock(block);
		}

		[ContextMenu("Refresh")]
		void Refresh() {
			paletteRenderer = GetComponent<Renderer>();
			block = new MaterialPropertyBlock();
			invalid = false;
		}
		
		void Update() {
			if (invalid) return;
			if (paletteRenderer != null && block != null) {
				block.SetFloat("_CustomTime", time);
				paletteRenderer.SetPropertyBlock(block);
			} else if(Application.isEditor) {
				Refresh();
				if (paletteRenderer == null || block == null) {
					invalid = true;
					throw new Exception("Attach renderer to this object and call Refresh().");
				}
			}
		}
	}
}
