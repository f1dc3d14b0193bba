/*
 * Registers named sprite-and-sound variants in a static table shared by every RoundCase, and lets
 * an instance apply one of them to its PersistentShit component by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Butcher.Game;
using Butcher.Game.Level;
using Butcher.Game.Particles.CommonComponents;
using Butcher.Core;
using UnityShared.Sound;


namespace Butcher.Game.Particles
{
    [RequireComponent(typeof(PersistentShit))]
    public class RoundCase : PausableMonoBehaviour
    {
        [Serializable]
        public class RoundCaseType
        {
            public string name;
            public Sprite sprite;
            public FMODAudioSource collisionClip;
        }

        /// <summary>
        /// Static, so the first instance to register a name decides that variant for all instances;
        /// later entries with the same name are ignored.
        /// </summary>
        static Dictionary<string, RoundCaseType> caseTypes = new Dictionary<string, RoundCaseType>();

        [SerializeField] RoundCaseType[] types;
        [HideInInspector] public PersistentShit persistentShit;

        void Awake()
        {
            persistentShit = GetComponent<PersistentShit>();

            for (int i = 0; i < this.types.Length; i++)
            {
                var key = this.types[i].name;
                if (!caseTypes.ContainsKey(key))
                {
                    caseTypes[key] = this.types[i];
                }
            }
        }

        /// <summary>
        /// Unknown names leave the current sprite and clips unchanged. Only names that some
        /// instance has registered in Awake can be applied.
        /// </summary>
        public void SetVariant(string name)
        {
            if (caseTypes.ContainsKey(name))
            {
                var type = caseTypes[name];
                persistentShit.SetSprite(type.sprite);
                persistentShit.onCollisionClips = type.collisionClip;
            }
        }
    }
}
