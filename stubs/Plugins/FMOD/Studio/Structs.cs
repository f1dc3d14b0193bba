// Stand-in for the structs of FMOD Studio's API (FMOD is not here): 3D attributes of an instance and what the timeline callbacks receive.
using System;
using System.Runtime.InteropServices;

namespace FMOD.Studio {
	public struct ATTRIBUTES_3D {
		public VECTOR position;
		public VECTOR velocity;
		public VECTOR forward;
		public VECTOR up;
	}

	// Bars and beats count from 1; position in milliseconds; tempo in beats per minute.
	[StructLayout(LayoutKind.Sequential)]
	public struct TIMELINE_BEAT_PROPERTIES {
		public int bar;
		public int beat;
		public int position;
		public float tempo;
	}

	// name: the marker's name, a NUL-terminated UTF-8 string; position in milliseconds.
	[StructLayout(LayoutKind.Sequential)]
	public struct TIMELINE_MARKER_PROPERTIES {
		public IntPtr name;
		public int position;
	}
}
