using System;
using UnityEngine;

namespace UnityShared.IO
{
    public static class ResourcesExt
    {
        public static byte[] LoadBin(string streamingPath)
        {
            WWW www = LoadSync(ref streamingPath);
            return www.bytes;
        }
        public static string LoadText(string streamingPath)
        {
            WWW www = LoadSync(ref streamingPath);
            return www.text;
        }
        public static AudioClip LoadMusic(string streamingPath)
        {
            WWW www = LoadSync(ref streamingPath);
            return www.audioClip;
        }

        /// <summary>
        /// Blocks the calling thread until the request finishes. Any reported error is thrown.
        /// </summary>
        private static WWW LoadSync(ref string streamingPath)
        {
            if (!streamingPath.Contains("://")) {
                streamingPath = "file://" + streamingPath;
            }

            WWW www = new WWW(streamingPath);

            if (www == null) {
                throw new Exception("Unknown error.");
            }

            while (!www.isDone){}

            if (www.error != null && www.error.Length > 0) {
                throw new Exception(www.error);
            }

            return www;
        }
    }
}
