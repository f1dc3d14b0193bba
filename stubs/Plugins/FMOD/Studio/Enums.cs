// Stand-in for the enums and the event callback of FMOD Studio's API (FMOD is not here), the names the game uses.
using System;

namespace FMOD.Studio {
	public enum STOP_MODE {
		ALLOWFADEOUT,
		IMMEDIATE
	}

	public enum LOAD_BANK_FLAGS {
		NORMAL
	}

	public enum PLAYBACK_STATE {
		PLAYING,
		STOPPED
	}

	[Flags]
	public enum EVENT_CALLBACK_TYPE : uint {
		TIMELINE_MARKER = 0x1,
		TIMELINE_BEAT = 0x2,
		ALL = 0xFFFFFFFF
	}

	// type: what happened; eventInstance: the instance's handle; parameters: a TIMELINE_MARKER_PROPERTIES or TIMELINE_BEAT_PROPERTIES in unmanaged memory, valid during the call.
	public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr eventInstance, IntPtr parameters);
}
