/*
 * Fires a missile from a circuit-driven trap each time its modulated signal turns on. The circuit
 * sets state through ProcessSignal, Open or Close, and the SignalModulator reshapes it every
 * frame. Update launches a pooled Grenade only on a change from OFF to ON, not while the signal
 * stays ON.
 */
using Butcher.Core;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using Butcher.Game.Weapons;
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Game.Objects
{
    public class MissileTrap : CircuitElement
    {
        private SignalModulator modulator;
        private CircuitSignal modState;
        [SerializeField] private Sprite[] sprites;
        [Spawner(FlameTrapDirection.UP)] public FlameTrapDirection Direction;
        [SerializeField] private Grenade missilePrefab;
        [Spawner(CircuitSignal.OFF)] public CircuitSignal InitState;
        [Spawner(false)] public bool isHoming;
        
        [SerializeField] private FMODAudioSource shotSound;

        public void Open()
        {
            state = CircuitSignal.ON;
        }

        public void Close()
        {
            state = CircuitSignal.OFF;
        }

        void Start()
        {
            state = InitState;
            modulator = GetComponent<SignalModulator>();
            GetComponent<SpriteRenderer>().sprite = sprites[(int) Direction];
            // Starting from the modulated OFF value means an InitState of ON can fire on the first
            // Update.
            modState = modulator.ModulateInput(CircuitSignal.OFF);
        }

        void Update()
        {
            var oldModState = modState;
            modState = modulator.ModulateInput(state);
            // Fires only on the change to ON, so one pulse gives one missile.
            if (modState != oldModState && modState == CircuitSignal.ON)
            {
                // Each Direction value is one eighth of a turn counterclockwise from +x; value 2
                // gives π/2 and dir (0, 1).
                var rad = 2 * Mathf.PI * (int) Direction / 8f;
                var dir = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
                // The missile starts one unit out along dir and moves at speed 1 in that
                // direction.
                var pos = (Vector2)transform.position + dir;
                var grenade = ObjectPool.Next<Grenade>(missilePrefab);
                grenade.physical.RealPosition = pos;
                grenade.physical.velocity = dir;
                grenade.maxLife = 100*60;
                grenade.owner = null;
                ObjectPool.Done(grenade);
                // Homing needs a current level with a player. Grenades without an
                // OnSetHomingTarget handler ignore the message.
                if (isHoming && ScriptEnvironment.CurrentLevel != null && ScriptEnvironment.CurrentLevel.player != null)
                {
                    var targetActor = ScriptEnvironment.CurrentLevel.player;
                    grenade.SendMessage("OnSetHomingTarget", new Weapon.HomingTarget {transform = targetActor.transform, offset = targetActor.SightPosition3 - targetActor.transform.position}, SendMessageOptions.DontRequireReceiver);
                }

                shotSound.PlayOneShot(transform.position);
            }
        }

        protected override void ProcessSignal(CircuitSignal signal)
        {
            state = signal;
            if (state == CircuitSignal.ON)
            {
                // Each ON signal restarts the modulator's timer, so its pattern begins anew.
                modulator.ResetTimer();
            }
        }
    }
}
