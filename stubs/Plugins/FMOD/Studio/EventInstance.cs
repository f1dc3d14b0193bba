// Stand-in for FMOD Studio's EventInstance (FMOD is not here): one playing of an event or snapshot. It keeps its state (playing until
// stopped, or until its timeline ends when the bank gives it a length; paused; volume; parameter values; 3D attributes; timeline position)
// and, while it plays, fires the beat and marker callbacks of its timeline; nothing sounds.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace FMOD.Studio {
	public class EventInstance {
		readonly EventDescription description;
		readonly IntPtr handle;
		readonly float[] parameterValues;
		bool isPlaying;
		bool paused;
		bool released;
		float volume = 1f;
		ATTRIBUTES_3D attributes;
		// Milliseconds; the next Advance fires what lies in [position, position + elapsed).
		double position;
		EVENT_CALLBACK callback;
		EVENT_CALLBACK_TYPE callbackMask;

		internal EventInstance(EventDescription description) {
			this.description = description;
			this.handle = description.system.NextHandle();
			this.parameterValues = new float[description.parameters.Count];
		}

		public RESULT getDescription(out EventDescription description) {
			description = released ? null : this.description;
			return released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		// Plays from the start of the timeline, also when it was playing already.
		public RESULT start() {
			if (released) {
				return RESULT.ERR_INVALID_HANDLE;
			}
			position = 0;
			SetPlaying(true);
			return RESULT.OK;
		}

		// There is no fade-out to wait for: both modes stop at once.
		public RESULT stop(STOP_MODE mode) {
			if (released) {
				return RESULT.ERR_INVALID_HANDLE;
			}
			SetPlaying(false);
			return RESULT.OK;
		}

		// The handle is no longer valid. An instance that plays towards the end of its timeline goes on to that end; one without an end stops now.
		public RESULT release() {
			if (released) {
				return RESULT.ERR_INVALID_HANDLE;
			}
			released = true;
			if (isPlaying && (description.length == 0 || description.loop)) {
				SetPlaying(false);
			}
			return RESULT.OK;
		}

		public RESULT getPlaybackState(out PLAYBACK_STATE state) {
			state = isPlaying ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
			return released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT setPaused(bool paused) {
			if (released) {
				return RESULT.ERR_INVALID_HANDLE;
			}
			this.paused = paused;
			return RESULT.OK;
		}

		public RESULT getPaused(out bool paused) {
			paused = this.paused;
			return released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT setVolume(float volume) {
			if (released) {
				return RESULT.ERR_INVALID_HANDLE;
			}
			this.volume = volume;
			return RESULT.OK;
		}

		public RESULT set3DAttributes(ATTRIBUTES_3D attributes) {
			if (released) {
				return RESULT.ERR_INVALID_HANDLE;
			}
			this.attributes = attributes;
			return RESULT.OK;
		}

		// Milliseconds; a marker or beat at that very position fires on the next update.
		public RESULT setTimelinePosition(int position) {
			if (released) {
				return RESULT.ERR_INVALID_HANDLE;
			}
			if (position < 0 || (description.length > 0 && position > description.length)) {
				return RESULT.ERR_INVALID_PARAM;
			}
			this.position = position;
			return RESULT.OK;
		}

		public RESULT getParameterCount(out int count) {
			count = released ? 0 : parameterValues.Length;
			return released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT setParameterValue(string name, float value) {
			if (released) {
				return RESULT.ERR_INVALID_HANDLE;
			}
			int index = description.parameters.IndexOf(name);
			if (index < 0) {
				return RESULT.ERR_EVENT_NOTFOUND;
			}
			parameterValues[index] = value;
			return RESULT.OK;
		}

		public RESULT setParameterValueByIndex(int index, float value) {
			if (released) {
				return RESULT.ERR_INVALID_HANDLE;
			}
			if (index < 0 || index >= parameterValues.Length) {
				return RESULT.ERR_INVALID_PARAM;
			}
			parameterValues[index] = value;
			return RESULT.OK;
		}

		// callback null: no more callbacks.
		public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackMask) {
			if (released) {
				return RESULT.ERR_INVALID_HANDLE;
			}
			this.callback = callback;
			this.callbackMask = callbackMask;
			return RESULT.OK;
		}

		void SetPlaying(bool value) {
			isPlaying = value;
			description.system.SetPlaying(this, value);
		}

		struct TimelineEvent {
			public double position;
			public EVENT_CALLBACK_TYPE type;
			public int beatIndex;
			public string marker;
		}

		// Called by System.Update for a playing instance.
		internal void Advance(double milliseconds) {
			if (paused) {
				return;
			}
			double to = position + milliseconds;
			int length = description.length;
			while (length > 0 && to >= length) {
				Fire(position, length);
				if (!isPlaying) {
					return;
				}
				if (!description.loop) {
					position = length;
					SetPlaying(false);
					return;
				}
				position = 0;
				to -= length;
			}
			Fire(position, to);
			if (isPlaying) {
				position = to;
			}
		}

		// Beats and markers in [from, to), in timeline order.
		void Fire(double from, double to) {
			if (callback == null || from >= to) {
				return;
			}
			var due = new List<TimelineEvent>();
			if ((callbackMask & EVENT_CALLBACK_TYPE.TIMELINE_BEAT) != 0 && description.tempo > 0f) {
				double interval = 60000.0 / description.tempo;
				for (int k = (int)Math.Ceiling(from / interval); k * interval < to; k++) {
					due.Add(new TimelineEvent { position = k * interval, type = EVENT_CALLBACK_TYPE.TIMELINE_BEAT, beatIndex = k });
				}
			}
			if ((callbackMask & EVENT_CALLBACK_TYPE.TIMELINE_MARKER) != 0) {
				foreach (EventDescription.Marker marker in description.markers) {
					if (marker.position >= from && marker.position < to) {
						due.Add(new TimelineEvent { position = marker.position, type = EVENT_CALLBACK_TYPE.TIMELINE_MARKER, marker = marker.name });
					}
				}
			}
			due.Sort((a, b) => a.position != b.position ? a.position.CompareTo(b.position) : a.type.CompareTo(b.type));
			foreach (TimelineEvent e in due) {
				// a callback may clear itself (setCallback(null, ...)) or stop the instance
				if (callback == null || (callbackMask & e.type) == 0) {
					return;
				}
				if (e.type == EVENT_CALLBACK_TYPE.TIMELINE_BEAT) {
					var beat = new TIMELINE_BEAT_PROPERTIES {
						bar = e.beatIndex / description.beatsPerBar + 1,
						beat = e.beatIndex % description.beatsPerBar + 1,
						position = (int)e.position,
						tempo = description.tempo
					};
					Call(e.type, beat);
				} else {
					byte[] name = Encoding.UTF8.GetBytes(e.marker + "\0");
					IntPtr namePtr = Marshal.AllocHGlobal(name.Length);
					try {
						Marshal.Copy(name, 0, namePtr, name.Length);
						Call(e.type, new TIMELINE_MARKER_PROPERTIES { name = namePtr, position = (int)e.position });
					} finally {
						Marshal.FreeHGlobal(namePtr);
					}
				}
			}
		}

		void Call<T>(EVENT_CALLBACK_TYPE type, T properties) where T : struct {
			IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
			try {
				Marshal.StructureToPtr(properties, ptr, false);
				callback(type, handle, ptr);
			} finally {
				Marshal.FreeHGlobal(ptr);
			}
		}

		public override string ToString() {
			return description.path;
		}
	}
}
