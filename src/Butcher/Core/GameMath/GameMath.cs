/*
 * Small numeric helpers. NoRepeatingRandom fixes one random permutation of a range at construction
 * and hands it out cyclically. LazyFloat moves a value toward a target, either with an
 * accelerating, damped speed (Process, ProcessFixed) or at a constant rate (the Linear variants).
 * LazyFloat is a struct, so its state advances only when these methods are called on the stored
 * field itself, not on a copy.
 */
using System;
using System.Collections.Generic;
using Butcher.Core;
using UnityEngine;
using Rand = UnityEngine.Random;
namespace Butcher.Core.GameMath
{

    public class NoRepeatingRandom
    {
        int[] results;
        int counter;
        /// <summary>
        /// Draws without replacement from a list of every number in range, so results is a shuffled
        /// permutation: (0, 3) might give [2, 0, 1].
        /// </summary>
        public NoRepeatingRandom(int from, int toExclusive)
        {
            int size = toExclusive - from;
            results = new int[size];
            List<int> from_list = new List<int>();
            for (int i = 0; i < size; i++) {
                from_list.Add(from + i);
            }
            for (int i = 0; i < size; i++) {
                int randomRes = Rand.Range(0, from_list.Count);
                results[i] = from_list[randomRes];
                from_list.RemoveAt(randomRes);
            }
        }
        public int Next()
        {
            int number = results[counter];
            // Wraps to the start and repeats the same order each cycle, so a value recurs only
            // after every other value has been returned.
            counter = (counter+1)%results.Length;
            return number;
        }
    }
    public struct LazyFloat
    {
        public float target;
        float currentValue;
        public float laziness;
        public float speed;
        public LazyFloat(float val, float laziness)
        {
            this.laziness = laziness;
            this.target = val;
            currentValue = val;
            this.speed = 0;
        }
        public float Value
        {
            get => currentValue;
            // Snaps both the current value and the target, cancelling any movement toward the old
            // target.
            set => target = currentValue = value;
        }
        public void Process()
        {
            Compute(Time.deltaTime, target, laziness, ref currentValue, ref speed);
        }
        public void ProcessFixed()
        {
            Compute(Time.fixedDeltaTime, target, laziness, ref currentValue, ref speed);
        }
        public void ProcessLinear()
        {
            ComputeLinear(Time.deltaTime, target, laziness, ref currentValue);
        }
        public void ProcessLinearFixed()
        {
            ComputeLinear(Time.fixedDeltaTime, target, laziness, ref currentValue);
        }

        static float compatibilityFactor = 10;
        static float amountToSpeedFadeFactor = 0.0011111111f;
        static float perfectDeltaTime = 0.016666668f;
        static float toleranceDelta = 1;
        public static void Compute(float deltaTime, float target, float laziness, ref float currentValue, ref float speed)
        {
            float delta = target - currentValue;
            // Within toleranceDelta (1 unit) of the target the value snaps and speed resets.
            if (Mathf.Abs(delta) < toleranceDelta) {
                currentValue = target;
                speed = 0;
                return;
            }
            float aSpeedMul = laziness * compatibilityFactor;
            // Damping factor in [0,1) that shrinks with the distance. Laziness 1 gives aSpeedMul
            // 10; at distance 90, 10 × 0.0011111111 × 90 ≈ 1, so aSpeedFade = 1 − 1/2 = 0.5, while
            // at distance 9 it is about 0.09.
            float aSpeedFade = 1f - 1f / (aSpeedMul * amountToSpeedFadeFactor * Mathf.Abs(delta) + 1f);

            speed = speed + Mathf.Sign(delta) * aSpeedMul * deltaTime;
            // Raising the factor to deltaTime / perfectDeltaTime keeps the damping per second the
            // same across frame lengths.
            speed = speed * (Mathf.Pow(aSpeedFade, deltaTime / perfectDeltaTime));
            currentValue = currentValue + speed * deltaTime;
        }
        public static void ComputeLinear(float deltaTime, float target, float laziness, ref float currentValue)
        {
            // Constant step of laziness units per second, clamped so it never passes the target.
            float dif = laziness * deltaTime;
            if (currentValue < target) {
                currentValue = Mathf.Min(currentValue + dif, target);
            }
            else {
                currentValue = Mathf.Max(currentValue - dif, target);
            }
        }
    }
}
