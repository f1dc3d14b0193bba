namespace Butcher.Game.Objects {
    /// <summary>
    /// The way a missile trap shoots: value i is the angle i * 45 degrees counterclockwise from the right
    /// and the index of its sprite (MissileTrap), as FlameTrapDirection.
    /// </summary>
    public enum MissileTrapDirection {
        RIGHT,
        UP_RIGHT,
        UP,
        UP_LEFT,
        LEFT,
        DOWN_LEFT,
        DOWN,
        DOWN_RIGHT
    }
}
