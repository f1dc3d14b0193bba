/*
 * Builds, at Awake, a name-keyed lookup of FMODAudioSource components found on this object's
 * direct children. The indexer returns null for any name not found, including every name asked for
 * before Awake has run.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityShared.Sound;

namespace Butcher.Core
{
    public class MultipleAudioClipSet : MonoBehaviour
    {
        private Dictionary<string, FMODAudioSource> clips = new Dictionary<string, FMODAudioSource>();

        public FMODAudioSource this[string s]
        {
            get { return this.clips.ContainsKey(s) ? this.clips[s] : null; }
        }

        private void Awake()
        {
            for (int i = 0, len = this.transform.childCount; i < len; i++)
            {
                Transform child = this.transform.GetChild(i);
                FMODAudioSource source = child.GetComponent<FMODAudioSource>();

                if (source != null)
                {
                    // Children with the same name overwrite each other, so the last one in child
                    // order wins.
                    this.clips[child.gameObject.name] = source;
                }
            }
        }
    }
}
