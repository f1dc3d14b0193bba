using System;

namespace Butcher.Game.Objects {
    /// <summary>
    /// The ways a door opens: flags, Door tests each with (dir &amp; X) &gt; 0.
    /// </summary>
    [Flags]
    public enum DoorDirection {
        UP = 1,
        DOWN = 2,
        LEFT = 4,
        RIGHT = 8
    }
}
