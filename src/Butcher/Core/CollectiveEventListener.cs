namespace Butcher.Core {
    /// <summary>
    /// Called by Events.Collect once every observed object has sent the event.
    /// </summary>
    public delegate void CollectiveEventListener();
}

// Named by `using` in ParticleSystemData, ParticleDefinition and PaintSystem; no type of the game lives there.
namespace Butcher.Core.Extensions { }
namespace Butcher.Core.Pooling.MonoBehaviours { }
