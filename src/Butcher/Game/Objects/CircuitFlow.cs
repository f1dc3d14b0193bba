/*
 * Builds logic circuits from CircuitElement components linked as a directed graph of inputs and
 * outputs. A signal enters through UpdateSignal; each gate computes its state and pushes it to all
 * outputs. NOT, AND and OR gates compute from the incoming signal or their inputs' State values,
 * so each element sets its state before broadcasting. CircuitFlow's factories create gate objects
 * under one shared container and wire each gate to feed the element passed in.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Butcher.Game.Objects
{
    public abstract class CircuitElement : Butcher.Core.PausableMonoBehaviour
    {
        protected System.Collections.Generic.List<CircuitElement> inputs = new System.Collections.Generic.List<CircuitElement>();
        protected System.Collections.Generic.List<CircuitElement> outputs = new System.Collections.Generic.List<CircuitElement>();

        protected CircuitSignal state;
        public CircuitSignal State
        {
            get { return state; }
        }

        public CircuitElement ConnectTo(CircuitElement ce)
        {
            // Links both sides only when neither already lists the other, so duplicates are
            // ignored; returns this, so a.ConnectTo(b).ConnectTo(c) feeds b and c from a.
            if (this.outputs.IndexOf(ce) == -1 && ce.inputs.IndexOf(this) == -1)
            {
                ce.inputs.Add(this);
                this.outputs.Add(ce);
            }

            return this;
        }

        /// <summary>
        /// Each side is removed on its own, so a half-recorded link is also cleaned up.
        /// </summary>
        public CircuitElement DisconnectFrom(CircuitElement ce)
        {
            if (this.outputs.IndexOf(ce) != -1)
            {
                this.outputs.Remove(ce);
            }
            if (ce.inputs.IndexOf(this) != -1)
            {
                ce.inputs.Remove(this);
            }

            return this;
        }

        public void UpdateSignal(CircuitSignal signal)
        {
            this.ProcessSignal(signal);
        }

        /// <summary>
        /// Propagation is synchronous: each output's whole downstream chain runs before the next
        /// output gets the signal.
        /// </summary>
        protected void BroadcastSignal(CircuitSignal signal)
        {
            for (int i = 0; i < this.outputs.Count; ++i)
            {
                this.outputs[i].UpdateSignal(signal);
            }
        }

        protected abstract void ProcessSignal(CircuitSignal signal);
    }

    public static class CircuitFlow
    {
        private class Not : CircuitElement
        {
            protected override void ProcessSignal(CircuitSignal signal)
            {
                // Uses only the incoming signal, mapping value 0 to 1 and 1 to 0.
                this.state = (CircuitSignal)(1 - (int)signal);
                this.BroadcastSignal(this.state);
            }
        }

        private class Or : CircuitElement
        {
            protected override void ProcessSignal(CircuitSignal signal)
            {
                // With no inputs the result stays OFF.
                this.state = CircuitSignal.OFF;

                for (int i = 0; i < this.inputs.Count; ++i)
                {
                    if (this.inputs[i].State == CircuitSignal.ON)
                    {
                        this.state = CircuitSignal.ON;
                        break;
                    }
                }

                this.BroadcastSignal(this.state);
            }
        }

        private class And : CircuitElement
        {
            protected override void ProcessSignal(CircuitSignal signal)
            {
                // With no inputs the result stays ON.
                this.state = CircuitSignal.ON;

                for (int i = 0; i < this.inputs.Count; ++i)
                {
                    if (this.inputs[i].State == CircuitSignal.OFF)
                    {
                        this.state = CircuitSignal.OFF;
                        break;
                    }
                }

                this.BroadcastSignal(this.state);
            }
        }

        private class Xor : CircuitElement
        {
            protected override void ProcessSignal(CircuitSignal signal)
            {
                // Any input count other than exactly two yields OFF.
                if (this.inputs.Count != 2)
                {
                    this.state = CircuitSignal.OFF;
                    this.BroadcastSignal(this.state);
                    return;
                }

                var i0 = this.inputs[0];
                var i1 = this.inputs[1];

                this.state = ((i0.State == CircuitSignal.ON) != (i1.State == CircuitSignal.ON)) ? CircuitSignal.ON : CircuitSignal.OFF;
                this.BroadcastSignal(this.state);
            }
        }

        private class Delay : CircuitElement
        {
            public float delay = 1f;

            protected override void ProcessSignal(CircuitSignal signal)
            {
                // Each signal starts its own wait, so two signals within the delay both arrive, in
                // order, one delay later.
                this.StartCoroutine(this.Delayed(signal, this.delay));
            }

            System.Collections.IEnumerator Delayed(CircuitSignal signal, float timeout)
            {
                yield return new WaitForSeconds(timeout);

                this.state = signal;
                this.BroadcastSignal(signal);
            }
        }

        static Transform logicGates = null;

        private static T Create<T>() where T: Component
        {
            var go = new UnityEngine.GameObject(typeof(T).Name);

            // The container is created lazily and again if it was destroyed, since a destroyed
            // Unity object compares equal to null.
            if (logicGates == null)
            {
                logicGates = new UnityEngine.GameObject("LogicGates").transform;
                logicGates.parent = Level.LevelManager.Instance.ObjectsContainer;
            }
            
            go.transform.parent = logicGates;

            return go.AddComponent<T>();
        }

        public static CircuitElement NOT()
        {
            return Create<Not>();
        }

        /// <summary>
        /// The new gate becomes an input of ce, feeding it, rather than reading from it.
        /// </summary>
        public static CircuitElement NOT(CircuitElement ce)
        {
            var not = Create<Not>();

            not.ConnectTo(ce);

            return not;
        }

        public static CircuitElement AND()
        {
            return Create<And>();
        }

        public static CircuitElement AND(CircuitElement ce)
        {
            var and = Create<And>();

            and.ConnectTo(ce);

            return and;
        }

        public static CircuitElement OR()
        {
            return Create<Or>();
        }

        public static CircuitElement OR(CircuitElement ce)
        {
            var or = Create<Or>();

            or.ConnectTo(ce);

            return or;
        }

        public static CircuitElement XOR()
        {
            return Create<Xor>();
        }

        public static CircuitElement XOR(CircuitElement ce)
        {
            var xor = Create<Xor>();

            xor.ConnectTo(ce);

            return xor;
        }

        public static CircuitElement DELAY(CircuitElement ce, float time)
        {
            var delay = Create<Delay>();

            delay.ConnectTo(ce);
            // Set after connecting; it is read only when a signal arrives.
            delay.delay = time;

            return delay;
        }
    }
}
