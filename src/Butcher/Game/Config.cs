/*
 * Holds the game's settings as static fields, each wrapped in a Setting that passes Config.Save to
 * its base class as a callback. Load and Save hand the Config type and one shared file name to
 * ConfigIO, which reads and writes these static settings. The video helpers read the windowed
 * setting at call time.
 */
using UnityEngine;
using UnityShared.Input;
using UnityShared.IO;
using UnityShared.Sound;


namespace Butcher.Game
{
public static class Config
{
	/// <summary>
	/// Same name for Load and Save, so both use a single settings file.
	/// </summary>
	private static string fileName = "settings";
	
	/// <summary>
	/// Both constructors pass Config.Save to the base class, so every setting gets the same save
	/// callback.
	/// </summary>
	public class Setting<T> : ConfigIO.GenericSetting<T> {
		public Setting() : base(Config.Save) {}
		public Setting(T startVal) : base(startVal, Config.Save) {}
	}
	
	//scripting options
	public static Setting<string> scriptDLLSourcePath = new Setting<string>(string.Empty);
	
	/// <summary>
	/// Defaults are what the settings hold until Load replaces them with stored values.
	/// </summary>
	public static Setting<bool> crtEffect = new Setting<bool>(false);
	public static Setting<bool> kioskMode = new Setting<bool>(false);
	public static Setting<bool> switchToNewWeapon = new Setting<bool>(true);
	public static Setting<bool> autoSwitchWeaponsOnNoAmmo = new Setting<bool>(true);
	public static Setting<bool> gamepadMode = new Setting<bool>(false);
	public static Setting<bool> wheelForWeaponChange = new Setting<bool>(true);
	public static Setting<float> audioVolume = new Setting<float>(1.0f);
	public static Setting<float> musicVolume = new Setting<float>(0.7f);
	public static Setting<bool> visualDecals = new Setting<bool>(true);
	public static Setting<float> contrast = new Setting<float>(0.7f);
	public static Setting<bool> windowed = new Setting<bool>(false);
	public static Setting<string> favoriteGamepad = new Setting<string>(string.Empty);
	public static Setting<bool> debugInfo = new Setting<bool>(false);
	public static Setting<string> highScoresServer = new Setting<string>("https://scores.example/report.php");
	
	public static void Load()
	{
		// Loads with SEND_SETTINGS_EVENT as the mode, so listeners can be notified of loaded
		// values.
		ConfigIO.LoadStatic(typeof(Config), fileName, ConfigIOMode.SEND_SETTINGS_EVENT);
	}
	
	public static void Save()
	{
		ConfigIO.SaveStatic(typeof(Config), fileName);
	}
	
	public static string ResolutionToString(Resolution r)
	{
		// Example: a 1920 by 1080 mode at 60 Hz gives "1920x1080@60".
		return r.width + "x" + r.height + "@" + r.refreshRate;
	}
	
	public static void ApplyVideoSettings(Resolution r)
	{
		// Full screen is the negation of the windowed setting, so set windowed before calling
		// this.
		Screen.SetResolution(r.width, r.height, !Config.windowed.Value, r.refreshRate);
	}

	//controls
	public static Setting<GameKeyCode> playerWalkLeft = new Setting<GameKeyCode>(GameKeyCode.A);
	public static Setting<GameKeyCode> playerWalkRight = new Setting<GameKeyCode>(GameKeyCode.D);
	public static Setting<GameKeyCode> playerJump = new Setting<GameKeyCode>(GameKeyCode.W);
	public static Setting<GameKeyCode> playerJumpOff = new Setting<GameKeyCode>(GameKeyCode.S);
	public static Setting<GameKeyCode> playerNextWeapon = new Setting<GameKeyCode>(GameKeyCode.E);
	public static Setting<GameKeyCode> playerPrevWeapon = new Setting<GameKeyCode>(GameKeyCode.Q);
	public static Setting<GameKeyCode> playerFire = new Setting<GameKeyCode>(GameKeyCode.Mouse0);
	public static Setting<GameKeyCode> playerMelee = new Setting<GameKeyCode>(GameKeyCode.Mouse1);
	public static Setting<GameKeyCode> playerInteract = new Setting<GameKeyCode>(GameKeyCode.Space);
	public static Setting<GameKeyCode> playerSuicide = new Setting<GameKeyCode>(GameKeyCode.RightBracket);
}

}
