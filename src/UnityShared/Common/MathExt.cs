using System.Collections.Generic;
using UnityEngine;

namespace UnityShared.Common
{
    public static class MathExt
    {
        /// <summary>
        /// Only x and y are snapped; z passes through. The int cast truncates toward zero before
        /// dividing, e.g. (7.9, -3.5) with grid 4 gives (4, 0). grid must be nonzero or the
        /// division throws.
        /// </summary>
        public static Vector3 SnapToGrid(this Vector3 pos, int grid)
        {
            pos.x = ((int)pos.x / grid) * grid;
            pos.y = ((int)pos.y / grid) * grid;
            return pos;
        }

        #region Closest choosing algorithms

        /// <summary>
        /// Returns the index of the nearest point, or -1 when the list is empty or no point
        /// qualifies. minDistance is compared with the squared distance, so a radius of 3 must be
        /// passed as 9. On ties the earlier index wins because the comparison is strict.
        /// </summary>
        public static int ChooseClosest(this List<Vector2> points, Vector2 position, float minDistance)
        {
            float closest = Mathf.Infinity;
            int selected = -1;

            int iMax = points.Count;
            for (int i = 0; i < iMax; i++)
            {
                Vector2 point = points[i];
                Vector2Test(position, minDistance, ref closest, ref selected, i, point);
            }

            return selected;
        }

        public static int ChooseClosest(this List<Vector3> points, Vector3 position, float minDistance)
        {
            float closest = Mathf.Infinity;
            int selected = -1;

            int iMax = points.Count;
            for (int i = 0; i < iMax; i++)
            {
                Vector3 point = points[i];
                Vector3Test(position, minDistance, ref closest, ref selected, i, point);
            }

            return selected;
        }

        public static int ChooseClosest(Vector2[] points, Vector2 position, float minDistance)
        {
            float closest = Mathf.Infinity;
            int selected = -1;

            int iMax = points.Length;
            for (int i = 0; i < iMax; i++)
            {
                Vector2 point = points[i];
                Vector2Test(position, minDistance, ref closest, ref selected, i, point);
            }

            return selected;
        }

        public static int ChooseClosest(Vector3[] points, Vector3 position, float minDistance)
        {
            float closest = Mathf.Infinity;
            int selected = -1;

            int iMax = points.Length;
            for (int i = 0; i < iMax; i++)
            {
                Vector3 point = points[i];
                Vector3Test(position, minDistance, ref closest, ref selected, i, point);
            }

            return selected;
        }

        #endregion
        #region Private choosing methods
        /// <summary>
        /// Accepts point i only if it is strictly nearer than the best so far and its squared
        /// distance is below minDistance.
        /// </summary>
        private static void Vector2Test(Vector2 position, float minDistance, ref float closest, ref int selected, int i, Vector2 point)
        {
            float delta = (point - position).sqrMagnitude;
            if (closest > delta && delta < minDistance)
            {
                closest = delta;
                selected = i;
            }
        }

        private static void Vector3Test(Vector3 position, float minDistance, ref float closest, ref int selected, int i, Vector3 point)
        {
            float delta = (point - position).sqrMagnitude;
            if (closest > delta && delta < minDistance)
            {
                closest = delta;
                selected = i;
            }
        }
        #endregion

        // Figure out the angle required to hit a moving target with a projectile of a given speed
        // Returns false if the target is outside of the hitting range.
        public static bool AimProjectileAtMovingTarget(
            float projectileSpeed,
            Vector2 projectilePosition,
            Vector2 targetPosition,
            Vector2 targetVelocity,
            out Vector2 projectileVelocity,
            out float time
            )
        {
            // Solves |rel + targetVelocity * t| = projectileSpeed * t, a quadratic A t² + B t + C
            // = 0 in the flight time t. Example: a stationary target at (10,0) and speed 5 give A
            // = -25, B = 0, C = 100 and roots 2 and -2, so time is 2 and the velocity is (5,0).
            float relTarPosX = targetPosition.x - projectilePosition.x;
            float relTarPosY = targetPosition.y - projectilePosition.y;

            // We need to solve in terms of: Time
            float A = targetVelocity.x * targetVelocity.x + targetVelocity.y * targetVelocity.y - projectileSpeed * projectileSpeed;
            float B = 2 * (relTarPosX * targetVelocity.x + relTarPosY * targetVelocity.y);
            float C = relTarPosX * relTarPosX + relTarPosY * relTarPosY;
            float D = B * B - 4 * A * C;

            // Outputs are set before the early returns, so a failure leaves a zero velocity and an
            // infinite time.
            projectileVelocity = Vector2.zero;
            time = Mathf.Infinity;

            // A negative discriminant means there is no real time at which the projectile can meet
            // the target.
            if (D < 0)
            {
                return false;
            }
            D = Mathf.Sqrt(D);

            float F = 2 * A;
            float sol0 = (-B - D) / F;
            float sol1 = (-B + D) / F;

            if (sol0 < 0 && sol1 < 0)
            {
                return false;
            }

            // Picks the smallest non-negative root. When sol1 is negative, sol0 must be the
            // non-negative one, because the both-negative case has already returned.
            if (sol1 < 0 || (sol0 < sol1 && sol0 >= 0))
            {
                time = sol0;
            }
            else
            {
                time = sol1;
            }

            // Aims at the predicted meeting point and rescales to projectileSpeed, so only the
            // direction comes from the solution.
            Vector2 resultVelocity = (targetPosition + targetVelocity * time - projectilePosition).normalized;
            projectileVelocity = resultVelocity * projectileSpeed;
            return true;
        }

        public static bool GetThrowAngle(
            Vector2 offset,
            float speed,
            float gravity,
            out float angle
            )
        {
            // g_x is zero when gravity or the horizontal offset is zero. The formula divides by
            // it, so that case returns false with angle 0.
            float g_x = gravity * offset.x;
            angle = 0;

            if (g_x == 0)
            {
                return false;
            }

            float v2 = speed * speed;

            float v4 = v2 * v2;
            // A negative root means speed is too low to reach offset under this gravity.
            float root = v4 - gravity * (g_x * offset.x + 2 * offset.y * v2);

            if (root < 0)
            {
                return false;
            }

            // Taking the minus root selects the lower, flatter of the two possible trajectories.
            angle = Mathf.Atan((v2 - Mathf.Sqrt(root)) / (g_x));
            if (offset.x > 0)
            {
                angle += Mathf.PI;
            }

            return true;
        }

        // Returns whether `vec` is between `a` and `b` counter-clockwise.
        // Determined by whether the cross product of (a x vec) and (a x b) have the same sign.
        // false when vec is INSIDE the convex area between the angles
        // This is called a reflex angle: http://en.wikipedia.org/wiki/Reflex_angle
        public static bool IsVectorBetweenVectors(Vector2 vec, Vector2 a, Vector2 b)
        {
            float crossAA = Cross2D(a, b);
            float crossAV = Cross2D(a, vec);
            float crossVB = Cross2D(b, vec);

            // crossAA > 0 means b lies less than half a turn counter-clockwise from a, so vec must
            // pass both tests. Otherwise the span exceeds half a turn and either test suffices.
            // Vectors lying exactly along a or b give false.
            if (crossAA > 0)
            {
                return crossAV > 0 && crossVB < 0;
            }
            return crossAV > 0 || crossVB < 0;
        }

        // true when vec is INSIDE the convex area between the angles
        public static bool IsVectorBetweenVectorsNonReflex(Vector2 vec, Vector2 a, Vector2 b)
        {
            float crossAA = Cross2D(a, b);
            float crossAV = Cross2D(a, vec);
            float crossVB = Cross2D(b, vec);

            // The else branch tests the mirrored signs, so the narrow wedge is accepted whichever
            // order a and b come in. Collinear a and b fall into that branch.
            if (crossAA > 0)
            {
                return crossAV > 0 && crossVB < 0;
            }
            return crossAV < 0 && crossVB > 0;
        }

        public static float Cross2D(Vector2 a, Vector2 b)
        {
            return (a.x * b.y - b.x * a.y); // Same as Z dimension of 3D cross product version
        }

        // Nice smooth movement curve from 0.005-1
        public static float EaseMovement(float x, float start, float end, float slope)
        {
            // Example: start 0, end 10, slope 0.5 and x = 1 give min(0.5, 4.5) = 0.5 and a result
            // of about 0.707. An x at or beyond either end clamps to 0.005, giving about 0.071.
            return Mathf.Sqrt(Mathf.Clamp(Mathf.Min((x - start) * slope, (end - x) * slope), 0.005f, 1));
        }

        public static void Verlet(ref Vector2 a, ref Vector2 b, ref Vector2 velA, ref Vector2 velB, float time = 1, float hardness = 1)
        {
            // With hardness 1 both points meet at their midpoint: a (0,0) and b (2,0) both end at
            // (1,0), velA gains (1,0)/time and velB loses the same.
            Vector2 delta = b - a;

            // how much reality bends from virtual to actual, half for each
            delta.x *= 0.5f * hardness;
            delta.y *= 0.5f * hardness;

            // find node traveling half, add velocity to real
            a.x += delta.x;
            a.y += delta.y;

            // inverse for other
            b.x -= delta.x;
            b.y -= delta.y;

            // half for both verlet
            delta.x /= time;
            delta.y /= time;

            velA.x += delta.x;
            velA.y += delta.y;

            velB.x -= delta.x;
            velB.y -= delta.y;
        }

        public static void VerletDistance(ref Vector2 a, ref Vector2 b, ref Vector2 velA, ref Vector2 velB, float distance, float time = 1, float hardness = 1)
        {
            // Example: a (0,0), b (5,0), distance 3 and hardness 1 give diff 2, so each point
            // moves 1, leaving a at (1,0) and b at (4,0).
            Vector2 delta = b - a;
            float orgDistance = delta.magnitude;

            // A zero length has no direction to correct along and would divide by zero below.
            if (orgDistance == 0)
            {
                return;
            }

            // diff is positive when the points are too far apart, which pulls them together, and
            // negative when they are too close, which pushes them apart.
            float diff = (orgDistance - distance);

            // percentage to be one distance apart
            delta.x = (delta.x / orgDistance) * diff;
            delta.y = (delta.y / orgDistance) * diff;

            // how much reality bends from virtual to actual, half for each
            delta.x *= 0.5f * hardness;
            delta.y *= 0.5f * hardness;

            // find node traveling half, add velocity to real
            a.x += delta.x;
            a.y += delta.y;

            // inverse for other
            b.x -= delta.x;
            b.y -= delta.y;

            // half for both verlet
            delta.x /= time;
            delta.y /= time;

            velA.x += delta.x;
            velA.y += delta.y;

            velB.x -= delta.x;
            velB.y -= delta.y;
        }

        /// <summary>
        /// a is an anchor that is never moved. b takes the whole correction, so hardness 1 snaps b
        /// onto a.
        /// </summary>
        public static void FixedVerlet(Vector2 a, ref Vector2 b, ref Vector2 velB, float time = 1, float hardness = 1)
        {
            Vector2 delta = b - a;

            // how much reality bends from virtual to actual, half for each
            delta.x *= hardness;
            delta.y *= hardness;

            // inverse for other
            b.x -= delta.x;
            b.y -= delta.y;

            // half for both verlet
            delta.x /= time;
            delta.y /= time;

            velB.x -= delta.x;
            velB.y -= delta.y;
        }

        /// <summary>
        /// Anchored version of VerletDistance: a (0,0), b (5,0) and distance 3 move b to (3,0).
        /// </summary>
        public static void FixedVerletDistance(Vector2 a, ref Vector2 b, ref Vector2 velB, float distance, float time = 1, float hardness = 1)
        {
            Vector2 delta = b - a;
            float orgDistance = delta.magnitude;

            if (orgDistance == 0)
            {
                return;
            }

            float diff = (orgDistance - distance);

            // percentage to be one distance apart
            delta.x = (delta.x / orgDistance) * diff;
            delta.y = (delta.y / orgDistance) * diff;

            // how much reality bends from virtual to actual, half for each
            delta.x *= hardness;
            delta.y *= hardness;

            // inverse for other
            b.x -= delta.x;
            b.y -= delta.y;

            // half for both verlet
            delta.x /= time;
            delta.y /= time;

            velB.x -= delta.x;
            velB.y -= delta.y;
        }

        /// <summary>
        /// Cubic Bezier in Bernstein form: t = 0 returns p0 and t = 1 returns p3. t is not clamped,
        /// so values outside 0..1 extrapolate.
        /// </summary>
        public static Vector2 Bezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
        {
            float u   = 1 - t;
            float tt  = t*t;
            float uu  = u*u;
            float uuu = uu * u;
            float ttt = tt * t;

            float ut3 = 3 * uu * t;
            float t3u = 3 * u * tt;

            return new Vector2(
                uuu * p0.x + ut3 * p1.x + t3u * p2.x + ttt * p3.x, 
                uuu * p0.y + ut3 * p1.y + t3u * p2.y + ttt * p3.y);
        }
    }
}
