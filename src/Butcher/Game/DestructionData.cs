using UnityEngine;
using Butcher.Game.Actors;

namespace Butcher.Game {
    /// <summary>
    /// A hit, sent with SendMessage("DestroyMessage", data).
    /// </summary>
    public class DestructionData {
        public float hurt;
        public Vector2 force;
        public Vector2 point;
        public PlatformerActor attacker;
    }
}

// Named by `using` in Emboweled, ItemDrop and Grenade; no type of the game lives there.
namespace Butcher.Game.Actions.ActionObjects { }
namespace Butcher.Game.Actions.Definitions { }
namespace Butcher.Game.Actions.Stack { }
namespace Butcher.Game.Actions.Variables { }
namespace Butcher.Game.Ai.Behaviours { }
namespace Butcher.Game.Data { }
namespace Butcher.Game.Entities { }
namespace Butcher.Game.GameObjects { }
namespace Butcher.Game.Mechanics { }
