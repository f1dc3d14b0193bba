namespace Butcher.Game.Objects {
    /// <summary>
    /// The way a saw turns, as the sign Saw multiplies its rotation angle and push by
    /// (a positive angle about z turns counterclockwise).
    /// </summary>
    public enum SawDirection {
        CW = -1,
        CCW = 1
    }
}
