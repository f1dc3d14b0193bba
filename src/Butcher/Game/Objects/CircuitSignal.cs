namespace Butcher.Game.Objects {
    /// <summary>
    /// The signal on a circuit wire. CircuitFlow inverts it as 1 - value.
    /// </summary>
    public enum CircuitSignal {
        OFF = 0,
        ON = 1
    }
}
