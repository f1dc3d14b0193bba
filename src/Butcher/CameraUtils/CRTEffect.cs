/*
 * Runs every frame this camera renders through the assigned material before display.
 */
using UnityEngine;

namespace Butcher.CameraUtils
{
    public class CRTEffect : MonoBehaviour
    {
        [SerializeField] Material material;
        private void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            Graphics.Blit(src, dst, material);
        }
    }
}
