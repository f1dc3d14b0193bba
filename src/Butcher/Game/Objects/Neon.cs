/*
 * Drives a Lamp from a circuit signal passed through a SignalModulator, with optional random
 * flicker; the lamp is updated only when its state changes.
 */
using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.Game.Objects
{
    [RequireComponent(typeof(Lamp))]
    [RequireComponent(typeof(SignalModulator))]
    [RequireComponent(typeof(SpriteRenderer))]
    public class Neon : CircuitElement
    {
        private SignalModulator modulator;
        private Lamp lamp;
        [Spawner] public float flickerProbability = 0f;

        private void Awake()
        {
            modulator = GetComponent<SignalModulator>();
            lamp = GetComponent<Lamp>();
            state = CircuitSignal.ON;
        }

        void Update()
        {
            if (state == CircuitSignal.OFF)
            {
                // OFF is applied once in ProcessSignal, so Update has nothing to do.
                return;
            }
            var modState = modulator.ModulateInput(state);
            if (flickerProbability > 0f)
            {
                // Rolled every frame: 0.05 turns the lamp off for about one frame in twenty.
                var flicker = Random.value <= flickerProbability;
                if (flicker) modState = CircuitSignal.OFF;
            }
            if (lamp.State != modState) lamp.UpdateSignal(modState);
        }

        protected override void ProcessSignal(CircuitSignal signal)
        {
            state = signal;
            // Needed because Update returns early while OFF and would never switch the lamp off.
            if (state == CircuitSignal.OFF && lamp.State != CircuitSignal.OFF)
            {
                lamp.UpdateSignal(CircuitSignal.OFF);
            }
        }
    }
}
