/*
 * Keeps game progress in one static XMLSaveData and moves it to and from a file as XML inside a
 * DES-encrypted stream. Save refuses to write until Load has been attempted, and also skips
 * writing unless the context mode is DEFAULT. SetSaveContext switches modes by reloading from
 * disk, and carries skulls over when leaving the level browser mode.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using UnityShared.Common;

namespace Butcher.Game {
	/// <summary>
	/// Holds info about game progress.
	/// </summary>
	public static class SaveGame {
		/// <summary>
		/// DES key used to encrypt/decrypt save game file.
		/// </summary>
		private const string key = "CHANGEME";

		public static XMLSaveData saveData;

		/// <summary>
		/// Load sets this even when reading fails, so Save can write only after some load attempt.
		/// </summary>
		private static bool isLoaded = false;

		private static SaveContextMode mode = SaveContextMode.DEFAULT;

		private static string fileName = "default-save.bin";

		public static void Reset() {
			saveData.Reset();
			Save();
		}

		public static SaveContextMode GetContextMode() {
			return mode;
		}

		/// <summary>
		/// Reloads the file into fresh data. When the mode being left is LEVEL_BROWSER, it copies
		/// skulls from the previous data and saves after the new mode is set, which writes only if
		/// that mode is DEFAULT. Passing the current mode does nothing.
		/// </summary>
		public static void SetSaveContext(SaveContextMode newMode) {
			if (newMode != mode) {
				var oldSaveData = saveData;
				bool save = false;
				saveData = new XMLSaveData();
				Load();
				if (mode == SaveContextMode.LEVEL_BROWSER) {
					saveData.RestoreSkulls(oldSaveData);
					save = true;
				}
				mode = newMode;
				if (save) {
					Save();
				}
			}
		}

		public static void Load() {
			try {
				Debug.Log("LOADING");
				// The streams run from the file through DES decryption, with the key bytes as both
				// key and IV, into UTF-8 text and then XML. AfterDeserialize runs on the result.
				using (var fs = File.Open(Utils.GetConfigPath(fileName), FileMode.Open))
				using (var cryptoProvider = new DESCryptoServiceProvider()) {
					cryptoProvider.Key = Encoding.ASCII.GetBytes(key);
					cryptoProvider.IV = Encoding.ASCII.GetBytes(key);
 
					using (CryptoStream cs = new CryptoStream(fs, cryptoProvider.CreateDecryptor(), CryptoStreamMode.Read))
					using (StreamReader sr = new StreamReader(cs, Encoding.UTF8)) {
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(XMLSaveData));
						saveData = (XMLSaveData)xmlSerializer.Deserialize(sr);
						saveData.AfterDeserialize();
					}
				}
			} catch (Exception e) {
				Debug.LogError("Game can't be loaded: " + ExceptionToString(e));

				// Copies the unreadable file aside as its path plus "_", the current tick count
				// and ".bak" before fresh data replaces it. A missing file also lands here; the
				// copy then fails and is logged.
				string backPath = Utils.GetConfigPath(fileName) + "_" + Convert.ToString(DateTime.Now.Ticks) + ".bak";
				try {
					File.Copy(Utils.GetConfigPath(fileName), backPath);
					Debug.LogError("Made a backup: " + backPath);
				} catch (Exception e2) {
					Debug.LogError("Can't make a backup: " + e2.Message);
				}

				saveData = new XMLSaveData();
			}
			isLoaded = true;
		}


		public static void Save() {
			if (!isLoaded) {
				Debug.Log("The game wasn't loaded, not saving.");
				return;
			}

			if (mode != SaveContextMode.DEFAULT) {
				Debug.Log("Trying to save in " + mode + " mode. Not saving.");
				return;
			}
			try {
				Debug.Log("SAVING");
				// FileMode.Create truncates any existing file. BeforeSerialize runs just before
				// the XML is written through the encrypting stream.
				using (var fs = File.Open(Utils.GetConfigPath(fileName), FileMode.Create))
				using (var cryptoProvider = new DESCryptoServiceProvider()) {
					cryptoProvider.Key = Encoding.ASCII.GetBytes(key);
					cryptoProvider.IV = Encoding.ASCII.GetBytes(key);
 
					using (CryptoStream cs = new CryptoStream(fs, cryptoProvider.CreateEncryptor(), CryptoStreamMode.Write))
					using (StreamWriter sw = new StreamWriter(cs, Encoding.UTF8)) {
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(XMLSaveData));
						saveData.BeforeSerialize();
						xmlSerializer.Serialize(sw, saveData);
					}
				}
			} catch (Exception e) {
				Debug.LogError("Game can't be saved: " + ExceptionToString(e));
			}
		}

		private static string ExceptionToString(Exception e) {
			return e.Message + " " + (e.InnerException != null ? " " + e.InnerException.Message : string.Empty);
		}
	}
}
