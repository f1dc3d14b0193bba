using UnityEngine;

namespace Butcher.Game.Objects {
    /// <summary>
    /// A moving thing others can stand on (a door, a train car): Platformer carries what stands on it.
    /// </summary>
    public interface IVelocityPlatform {
        /// <summary>Sets speed to the platform's speed.</summary>
        void GetPlatformExactSpeed(ref Vector2 speed);

        /// <summary>Moves pos along with the platform.</summary>
        void ApplyPlatformMovement(ref Vector2 pos);
    }
}
