// Stand-in for UnityEngine.WWW (the engine is not here): only file:// URLs, read at once.
using System;
using System.IO;
using System.Text;

namespace UnityEngine {
	public class WWW : IDisposable {
		public readonly byte[] bytes;
		public readonly string error;

		public WWW(string url) {
			string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
			try {
				bytes = File.ReadAllBytes(path);
			} catch (Exception e) {
				error = e.Message;
				bytes = new byte[0];
			}
		}

		public bool isDone {
			get { return true; }
		}

		public string text {
			get { return Encoding.UTF8.GetString(bytes); }
		}

		public AudioClip audioClip {
			get { return AudioClip.Create("music", 0, 1, 44100, false); }
		}

		public void Dispose() {
		}
	}
}
