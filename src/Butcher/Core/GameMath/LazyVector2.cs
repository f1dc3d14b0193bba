/*
 * Eases a 2D value toward a target once per call, either with accumulated speed that is pulled
 * toward the target and damped (Process, ProcessFixed) or at a constant rate (the Linear
 * variants). The caller must call one Process method each frame or fixed step, since nothing
 * advances on its own. Writing target starts a move, while assigning Value snaps both the current
 * value and the target, so no motion follows.
 */
using UnityEngine;



namespace Butcher.Core.GameMath
{
    public struct LazyVector2
    {
        private static float compatibilityFactor = 10f;

        private static float amountToSpeedFadeFactor = 1f / 900f;

        private static float perfectDeltaTime = 1f / 60f;

        private static float toleranceDelta = 1f;

        private Vector2 currentValue;

        public Vector2 speed;

        public Vector2 target;

        public float laziness;

        public Vector2 Value
        {
            get { return this.currentValue; }
            set
            {
                this.currentValue = value;
                this.target = value;
            }
        }

        public LazyVector2(Vector2 val, float laziness)
        {
            this.laziness = laziness;

            // Initialize the fields of the struct.
            this.speed = Vector2.zero;
            this.currentValue = val;
            this.target = val;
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

        private static void Compute(float deltaTime, Vector2 target, float laziness, ref Vector2 currentValue, ref Vector2 speed)
        {
            Vector2 distance = target - currentValue;
            // Already resting on the target with no speed, so nothing changes.
            if (distance.x == 0 && distance.y == 0 && speed.x == 0 && speed.y == 0) return;

            float deltaTarget = distance.magnitude;
            Vector2 directionTarget = distance.normalized;

            // Within one unit of the target and moving slower than one unit per second, the value
            // snaps to the target and stops, which ends tiny oscillations around it.
            if (deltaTarget < toleranceDelta && speed.magnitude < toleranceDelta)
            {
                currentValue = target;
                speed.x = 0; speed.y = 0;
                return;
            }

            float calculatedLaziness = laziness * compatibilityFactor;
            // Damping grows as the target gets closer: with laziness 1 (10 after scaling) and a
            // distance of 90, the term is 10 * 90 / 900 = 1, so speedFade = 1 - 1/2 = 0.5; at a
            // distance of 9 it is about 0.09, which brakes hard.
            float speedFade = 1 - 1 / (calculatedLaziness * amountToSpeedFadeFactor * deltaTarget + 1);
            speed = speed + (directionTarget * calculatedLaziness * deltaTime);
            // Raising the fade to deltaTime / (1/60) keeps damping per second the same at any
            // frame rate: at 30 fps the exponent is 2, so a 0.5 fade becomes 0.25.
            speed = speed * Mathf.Pow(speedFade, deltaTime / perfectDeltaTime);

            currentValue = currentValue + (speed * deltaTime);
        }

        private static void ComputeLinear(float deltaTime, Vector2 target, float laziness, ref Vector2 currentValue)
        {
            if (currentValue == target) return;

            // In linear mode laziness is a speed in units per second.
            float offset = laziness * deltaTime;
            Vector2 distance = target - currentValue;
            Vector2 directionTarget = distance.normalized;

            // Clamping to the target stops a step from overshooting it.
            if (offset > distance.magnitude)
            {
                currentValue = target;
            }
            else
            {
                currentValue = currentValue + (directionTarget * offset);
            }
        }

    }
}
