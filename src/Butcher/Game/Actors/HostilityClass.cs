using System;

namespace Butcher.Game.Actors
{
    /// <summary>
    /// Who an actor is to the others: one bit each, combined into masks by HostilityRelations.GetRelation.
    /// PlatformerActor tags itself with the name in CamelCase (PLAYER -> "Player", which Teleport compares).
    /// </summary>
    [Flags]
    public enum HostilityClass
    {
        /// <summary>
        /// Every value must stay a single distinct bit: GetRelation ORs them into masks and
        /// IsHostile tests with &amp;, so NONE never matches.
        /// </summary>
        NONE = 0,
        PLAYER = 1,
        ARMED_ENEMY = 2,
        UNARMED_ENEMY = 4,
        ANIMAL_ENEMY = 8,
        HOSTILE_ANIMAL_ENEMY = 16,
        WORLD = 32
    }
}

// Named by `using` in HurtingFlames, RailgunBullet and Boss1AI; no type of the game lives there.
namespace Butcher.Game.Actors.Components { }
namespace Butcher.Game.Actors.Influences { }
namespace Butcher.Game.Actors.Props { }
