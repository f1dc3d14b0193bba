using UnityEngine;
using Butcher.Core;
using Butcher.Game.Level;
using Butcher.Core.Extensions;
using Butcher.InGameEditor;

namespace Butcher.Game.Particles
{
    /// <summary>
    /// Plain data for one particle spawn. It holds no logic, so the code that reads it decides how
    /// position, offset and the multipliers combine.
    /// </summary>
    public class ParticleDefinition
    {
        /// <summary>
        /// The position to spawn the particle.
        /// </summary>
        public Vector2 position;

        /// <summary>
        /// The generation random offset.
        /// </summary>
        public Vector2 offset;

        /// <summary>
        /// The general velocity of the particle.
        /// </summary>
        public Vector2 generalVelocity;

        /// <summary>
        /// A multiplier for the start speed.
        /// </summary>
        public float speedMul;

        /// <summary>
        /// A multiplier for the life.
        /// </summary>
        public float lifeMul;

        /// <summary>
        /// The color of the particle.
        /// </summary>
        public Color color;
    }
}
