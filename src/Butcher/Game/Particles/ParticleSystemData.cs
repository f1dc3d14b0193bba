/*
 * Holds randomized start values for one Unity ParticleSystem that receives particles only through
 * explicit emission calls.
 */
using System;
using Butcher.Core;
using Butcher.Core.Pooling;
using Butcher.Core.Pooling.MonoBehaviours;
using UnityEngine;
using Butcher.Core.Extensions;
using Butcher.InGameEditor;

namespace Butcher.Game.Particles
{
    public class ParticleSystemData : MonoBehaviour
    {
        [HideInInspector]
        public ParticleSystem system;

        public float startSizeMin = 1.0f;
        public float startSizeMax = 1.0f;
        public float startSpeedMin = 1.0f;
        public float startSpeedMax = 1.0f;
        public float startRotationMin = 0;
        public float startRotationMax = 0;
        public float startLifetimeMin = 1.0f;
        public float startLifetimeMax = 1.0f;

        public float angularVelocityMin = 0;
        public float angularVelocityMax = 0;

        public bool binaryAngularVelocity = false;

        public Color32 startColorA = Color.white;
        public Color32 startColorB = Color.white;

        /// <summary>
        /// Must run before system is used. It caches the ParticleSystem, sets the emission rate to
        /// zero so particles appear only when code emits them, and simulates in world space so
        /// emitted particles don't follow this object.
        /// </summary>
        public void Load()
        {
            this.system = this.GetComponent<ParticleSystem>();
            this.system.emissionRate = 0;
            this.system.simulationSpace = ParticleSystemSimulationSpace.World;
        }

        /// <summary>
        /// Each of these getters draws a fresh random value on every read, so two reads give
        /// different results. StartColor blends between the two colors at a random point.
        /// </summary>
        public Color32 StartColor{ get{ return Color32.Lerp(this.startColorA, this.startColorB, UnityEngine.Random.value); } }

        public float StartSize { get { return UnityEngine.Random.Range(this.startSizeMin, this.startSizeMax); } }
        public float StartSpeed { get { return UnityEngine.Random.Range(this.startSpeedMin, this.startSpeedMax); } }
        public float StartRotation { get { return UnityEngine.Random.Range(this.startRotationMin, this.startRotationMax); } }
        public float StartLifetime { get { return UnityEngine.Random.Range(this.startLifetimeMin, this.startLifetimeMax); } }
        /// <summary>
        /// When binaryAngularVelocity is set, returns exactly the min or the max with equal chance,
        /// instead of a value between them.
        /// </summary>
        public float AngularVelocity { get { return this.binaryAngularVelocity ? (UnityEngine.Random.value < 0.5f ? this.angularVelocityMin : this.angularVelocityMax) : UnityEngine.Random.Range(this.angularVelocityMin, this.angularVelocityMax); } }
    }
}
