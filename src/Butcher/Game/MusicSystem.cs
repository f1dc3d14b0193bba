/*
 * Plays music through one FMOD Studio event instance at a time and tracks the music's timeline
 * position for gameplay code. Awake stores the singleton, the FMOD system and the beat callback,
 * so it must run before Play. Play stops and releases the previous event, then starts the new one
 * with the callback attached. The callback writes the static beat, bar and last marker name, and
 * the WaitForMarker coroutines poll that marker each frame. StopEvents clears this shared state
 * and cancels pending waits.
 */
using FMOD.Studio;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Butcher.Game
{
	public class MusicSystem : MonoBehaviour
    {
        /// <summary>
        /// Name of the latest timeline marker the callback reported; it holds only the most recent
        /// one.
        /// </summary>
        static string lastMarker = string.Empty;
		/// <summary>
		/// Name of the music last passed to Play; empty after Stop or StopNow, so the same name can
		/// then start again.
		/// </summary>
		static string currentMusic = string.Empty;
		public static MusicSystem Instance { get { return instance; } }

        private FMOD_StudioSystem system;
        /// <summary>
        /// Fixed at the origin, facing +z with +y up and no velocity, so every event is positioned
        /// the same wherever this object is.
        /// </summary>
        private FMOD.Studio.ATTRIBUTES_3D attributes;
        private EventInstance eventInstance;
        /// <summary>
        /// Kept in a field so the delegate stays reachable while native FMOD code may call it.
        /// </summary>
        private EVENT_CALLBACK beatCallback;
        static private int currentBeat;
        static private int currentBar;

		private MusicSystem()
		{
		}

        void Awake()
        {
            instance = this;
            this.beatCallback = this.BeatEventCallback;
            this.system = FMOD_StudioSystem.instance;
            this.transform.position = Vector3.zero;
            this.attributes = new FMOD.Studio.ATTRIBUTES_3D
            {
                forward = new FMOD.VECTOR { z = 1 },
                position = new FMOD.VECTOR(),
                up = new FMOD.VECTOR { y = 1 },
                velocity = new FMOD.VECTOR()
            };
        }

        static public int Bar{
            get { return currentBar; }
        }

        static public int Beat
        {
            get { return currentBeat; }
        }

        static MusicSystem instance;

        public void Play(string name)
        {
			// Called several times in a row, abort silently
			if (name == currentMusic) {
				return;
			}
			currentMusic = name;

            // StopEvents runs first so the old instance's callback is detached and beat, bar and
            // marker are zeroed before the new music starts.
            if (eventInstance != null)
            {
                StopEvents();
                this.eventInstance.stop(STOP_MODE.ALLOWFADEOUT);
                this.eventInstance.release();
            }

            // For example, "level1" becomes the event path "event:/level1".
            this.eventInstance = this.system.GetEvent("event:/" + name);
            if (this.eventInstance != null)
            {
				// Force callback
				this.eventInstance.setCallback(this.beatCallback, EVENT_CALLBACK_TYPE.ALL);

				// Check it is still stream musics
                EventDescription desc;
                this.eventInstance.getDescription(out desc);
                bool isStreamed;
                desc.isStream(out isStreamed);

                // A non-streamed event is only logged; it still plays.
                if (!isStreamed)
                {
                    Debug.LogError("Warning: " + name + " is not streamed!");
                }
                this.eventInstance.set3DAttributes(this.attributes);
                this.eventInstance.start();
                // Parameters are reset after start, so each new track begins with every parameter
                // at 0.
                this.eventInstance.setTimelinePosition(0);
                this.ResetParameters();
            }
        }

        public void PlayJingle(string name)
        {
            var ei = this.system.GetEvent("event:/" + name);

            ei.set3DAttributes(this.attributes);
            ei.start();
            ei.setTimelinePosition(0);
            // Released right after start, so FMOD frees the jingle once it finishes; jingles never
            // touch currentMusic, beat or markers.
            ei.release();
        }

        public void ResetParameters()
        {
            if (this.eventInstance != null)
            {
                int cnt;
                this.eventInstance.getParameterCount(out cnt);
                // Parameters are set by index, so every parameter is covered without knowing
                // names; zero parameters leaves the loop empty.
                for (int i = 0; i < cnt; i++)
                {
                    this.eventInstance.setParameterValueByIndex(i, 0f);
                }
            }
        }

        public void SetParam(string param, float value)
        {
            if (this.eventInstance != null)
            {
                this.eventInstance.setParameterValue(param, value);
            }
        }

        public void Pause()
        {
            if (this.eventInstance != null)
            {
                this.eventInstance.setPaused(true);
            }
        }

        public void Unpause()
        {
            if (this.eventInstance != null)
            {
                this.eventInstance.setPaused(false);
            }
        }

        public void Stop()
        {
            if (this.eventInstance != null)
            {
                this.eventInstance.stop(STOP_MODE.ALLOWFADEOUT);
				currentMusic = string.Empty;
            }
        }

        public void StopNow()
        {
            if (this.eventInstance != null)
            {
                this.eventInstance.stop(STOP_MODE.IMMEDIATE);
				currentMusic = string.Empty;
			}
        }

        public void StopEvents()
        {
            if (this.eventInstance != null)
            {
                // StopAllCoroutines below also drops any pending WaitForMarker, so its callback
                // never runs.
                this.eventInstance.setCallback(null, EVENT_CALLBACK_TYPE.ALL);
            }
            currentBeat = 0;
            currentBar = 0;
            lastMarker = string.Empty;
            this.StopAllCoroutines();
        }

        private void OnDestroy()
        {
            this.StopNow();

            if (this.eventInstance != null)
            {
                this.eventInstance.release();
            }
        }

        FMOD.RESULT BeatEventCallback(EVENT_CALLBACK_TYPE type, IntPtr instancePtr, IntPtr parameterPtr)
        {
            switch (type)
            {
                case FMOD.Studio.EVENT_CALLBACK_TYPE.TIMELINE_BEAT:
					{
						// Beat and bar come from the struct FMOD passes through parameterPtr; any
						// other callback type is ignored and still returns OK.
						TIMELINE_BEAT_PROPERTIES beatProperties = (TIMELINE_BEAT_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(TIMELINE_BEAT_PROPERTIES));
						currentBeat = beatProperties.beat;
						currentBar = beatProperties.bar;
					}
					break;

                case FMOD.Studio.EVENT_CALLBACK_TYPE.TIMELINE_MARKER:
					{
						TIMELINE_MARKER_PROPERTIES markerProperties = (TIMELINE_MARKER_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(TIMELINE_MARKER_PROPERTIES));
						// The marker name arrives as a pointer to a zero-terminated UTF-8 string.
						lastMarker = this.IntPtrToString(markerProperties.name);
                    }
					break;
            }
            return FMOD.RESULT.OK;
        }

        string IntPtrToString(IntPtr ptr)
        {
            int i = 0;
            // Counts bytes up to the terminating zero; for bytes 'A','B',0 the length is 2 and the
            // result is "AB".
            while (Marshal.ReadByte(ptr, i) != 0)
            {
                ++i;
            }
            byte[] stringBytes = new byte[i];
            Marshal.Copy(ptr, stringBytes, 0, i);
            return System.Text.Encoding.UTF8.GetString(stringBytes);
        }

        public void WaitForMarker(string name, Action callback)
        {
            this.StartCoroutine(this.WaitForMarkerCallback(name, callback));
        }

        public Coroutine WaitForMarker(string name)
        {
            return this.StartCoroutine(this.WaitForMarkerCoroutine(name));
        }

        /// <summary>
        /// Runs the polling coroutine to completion, then invokes the callback.
        /// </summary>
        IEnumerator WaitForMarkerCallback(string name, Action callback)
        {
            yield return this.WaitForMarker(name);

            callback();
        }

        IEnumerator WaitForMarkerCoroutine(string name)
        {
            // Ends without waiting if the marker is already the last one seen; if another marker
            // replaces it between two frames, the wait continues.
            while (name != lastMarker)
            {
                yield return null;
            }
        }
    }
}
