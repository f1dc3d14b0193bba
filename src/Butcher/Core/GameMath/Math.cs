/*
 * Static float helpers: one wraps a value into a repeating range, the other interpolates with a
 * double ease curve.
 */
using UnityEngine;

namespace Butcher.Core.GameMath {
    public class Math {

        public static float RepeatNeg(float value, float length) {
            // For example, -2 with length 10 becomes Mathf.Repeat(8, 10), which is 8.
            if (value < 0) return Mathf.Repeat(length + value, length);
            return Mathf.Repeat(value, length);
        }

        /// <summary>
        /// Interpolates between two values using a cubic equation.
        /// </summary>
        public static float SmoothLerp(float start, float end, float t) {
            // SmoothStep is applied twice, so the ease is sharper than a single SmoothStep.
            return Mathf.Lerp(start, end, Mathf.SmoothStep(0.0f, 1.0f, Mathf.SmoothStep(0, 1, t)));
        }
    }
}
