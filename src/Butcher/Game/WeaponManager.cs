/*
 * Acts as a static registry of weapon prefabs and their HUD slot and rank numbers. The static
 * constructor first loads a prefab for each non-zero WeaponName from Resources and then builds the
 * number tables. Weapons missing from the fixed HUD or rank tables get numbers appended after the
 * highest fixed one, and inverse rank-to-HUD and HUD-to-rank maps are filled. CreateWeapon returns
 * instances of the loaded prefabs. A pick-up message shows once per weapon until ClearKnownWeapons
 * runs.
 */
using Butcher.Game.UI;
using Butcher.Game.Weapons;

using System.Collections.Generic;

using UnityEngine;

using System;
namespace Butcher.Game
{
	public static class WeaponManager
	{
		private static Weapon[] weapons = null;

		/// <summary>
		/// The message methods index this directly, so a name that is absent here throws
		/// KeyNotFoundException.
		/// </summary>
		private static Dictionary<WeaponName, string> weaponToDisplayName
			= new Dictionary<WeaponName, string>()
			{
				{ WeaponName.PISTOL, "Pistol" },
				{ WeaponName.CHAINSAW, "Chainsaw" },
				{ WeaponName.SHOTGUN, "Shotgun" },
				{ WeaponName.ASSAULT_RIFLE, "Assault Rifle" },
				{ WeaponName.FLAMETHROWER, "Flamethrower" },
				{ WeaponName.GND_LAUNCHER, "Grenade Launcher" },
				{ WeaponName.RAILGUN, "Railgun" },
				{ WeaponName.NONE, "None" },
				{ WeaponName.BLOOD_PAINTER, "Test Weapon" },
				{ WeaponName.SPECIAL_MECH_FLAMER, "Mech Machine Gun" },
				{ WeaponName.SPECIAL_MECH_MISSILE, "Mech Missle" },
			};

		private static Dictionary<WeaponName, Weapon> weaponMap = new Dictionary<WeaponName, Weapon>();

		/// <summary>
		/// These are the fixed HUD slots 0 to 5; UpdateWeaponRanks appends any other weapon from 6
		/// upward.
		/// </summary>
		private static Dictionary<WeaponName, int> weaponToHUDIndex 
			= new Dictionary<WeaponName, int>()
		{
			{ WeaponName.CHAINSAW, 0	},
			{ WeaponName.SHOTGUN,  1	},
			{ WeaponName.ASSAULT_RIFLE,	   2	},
			{ WeaponName.FLAMETHROWER,     3	},
			{ WeaponName.GND_LAUNCHER,     4	},
			{ WeaponName.RAILGUN,		5	},
		};

		/// <summary>
		/// These are the fixed ranks 1 to 6; UpdateWeaponRanks appends any other weapon from 7
		/// upward.
		/// </summary>
		private static Dictionary<WeaponName, int> weaponToRank
			= new Dictionary<WeaponName, int>()
		{
			{ WeaponName.SHOTGUN,		1 },
			{ WeaponName.ASSAULT_RIFLE,	2 },
			{ WeaponName.RAILGUN,		3 },
			{ WeaponName.GND_LAUNCHER,	4 },
			{ WeaponName.FLAMETHROWER,  5 },
			{ WeaponName.CHAINSAW,		6 },
		};

		private static Dictionary<int, int> weaponRankToHUDIndex = new Dictionary<int, int>();
		private static Dictionary<int, int> weaponHUDIndexToRank = new Dictionary<int, int>();
		/// <summary>
		/// Used as a set: only the presence of a key matters.
		/// </summary>
		private static Dictionary<WeaponName, bool> knownWeapons = new Dictionary<WeaponName, bool>();

		private static int maxHUD = 0;
		private static int maxRank = 0;

		static WeaponManager()
		{
			// Loading must come first. A missing prefab throws here, which surfaces as a
			// TypeInitializationException on the first use of the class.
			LoadWeapons();
			UpdateWeaponRanks();
		}
		
		private static Weapon LoadWeapon(WeaponName weaponName)
		{
			string name = WeaponNameToString(weaponName);
			Weapon weapon = Resources.Load<Weapon>("Prefabs/Weapons/" + name);
			Debug.Log(weaponName + " " + name);
			if(weapon == null)
			{
				// A missing prefab stops loading.
				throw new UnityException("Weapon " + name + " doesn't exist!");
			}
			//Make sure the weaponName attribute has the correct weapon name.
			weapon.weaponName = weaponName;
			weaponMap[weaponName] = weapon;
			return weapon;
		}

		private static string WeaponNameToString(WeaponName wn)
		{
			return wn.ToString().UnderlineToCamelCase();
		}

		private static void LoadWeapons(){

			List<Weapon> tempList = new List<Weapon>();
			//Enum names should start with 1 when starting with 0, "failsafe" mode
			foreach(int value in Enum.GetValues(typeof(WeaponName))){
				if(value != 0){
					WeaponName wn = (WeaponName)value;
					Weapon w = LoadWeapon(wn);
					tempList.Add(w);
				}
			}
			// The array follows Enum.GetValues order with 0 skipped, so CreateWeapon(int) index 0
			// is the lowest non-zero value.
			weapons = tempList.ToArray();
		}

		public static int WeaponCount { get { return weapons.Length; } }

		/// <summary>
		/// After UpdateWeaponRanks this includes the appended slots.
		/// </summary>
		public static int MaxHUDIndex { get { return maxHUD; } }

		public static int MaxRank { get { return maxRank; } }

		public static void ClearKnownWeapons()
		{
			knownWeapons.Clear();
		}

		public static void DisplaySwitchMessage(HUD hud, WeaponName wn)
		{
			// The switch message is upper-cased and shown every time, unlike the pick-up message.
			hud.SetMessage("<color=#ffffff80>" + weaponToDisplayName[wn].ToUpper() + "</color>" , 1);
		}

		public static void DisplayPickUpMessage(HUD hud, WeaponName wn)
		{
			bool dontCare;
			// After the first message for a weapon, later pick-ups show nothing.
			if(knownWeapons.TryGetValue(wn, out dontCare)) {
				return;
			}

			hud.SetMessage("<color=#ffffff80>" + weaponToDisplayName[wn] + "</color>", 1);
			knownWeapons[wn] = true;
		}

		public static int GetRankFromHUDIndex(int hud)
		{
			int output = -1;
			// TryGetValue sets output to 0 on a miss, so it is reset to -1. The same applies to
			// the three lookups below.
			if (!weaponHUDIndexToRank.TryGetValue(hud, out output)) output = -1;
			
			return output;
		}
		
		public static int GetHUDIndexFromRank(int rank)
		{
			int output = -1;
			if (!weaponRankToHUDIndex.TryGetValue(rank, out output)) output = -1;
			
			return output;
		}
		
		public static int GetWeaponHUDIndex(WeaponName wn)
		{
			int result = -1;
			if (!weaponToHUDIndex.TryGetValue(wn, out result)) result = -1;
			return result;
		}
		
		public static int GetWeaponRank(WeaponName wn)
		{
			
			int result = -1;
			if (!weaponToRank.TryGetValue(wn, out result)) result = -1;
			return result;
		}

		public static Weapon CreateWeapon(int i)
		{
			// An out-of-range index returns null instead of throwing.
			if(i >= 0 && i < weapons.Length)
			{
				return UnityEngine.Object.Instantiate(weapons[i]);
			}
			return null;
		}

		public static Sprite[] GetWeaponPickUpFrames(WeaponName wn)
		{
			Weapon weapon = null;
			weaponMap.TryGetValue(wn, out weapon);
			// Returns null for a weapon that was never loaded.
			return weapon == null ? null : weapon.pickUpFrames;
		}

		public static Weapon CreateWeapon(WeaponName wn)
		{
			Weapon weapon = null;
			weaponMap.TryGetValue(wn, out weapon);
			if(weapon != null)
			{
				return UnityEngine.Object.Instantiate(weapon);
			}
			return null;
		}
		
		private static void UpdateWeaponRanks()
		{
			// The maxima start from the fixed tables: HUD 5 and rank 6.
			maxHUD = 0;
			maxRank = 0;
			foreach (var hud in weaponToHUDIndex.Values) {
				if (hud > maxHUD) {
					maxHUD = hud;
				}
			}
			foreach (var rank in weaponToRank.Values) {
				if (rank > maxRank) {
					maxRank = rank;
				}
			}

			foreach(int value in Enum.GetValues(typeof(WeaponName)))
			{
				if(value != 0){
					WeaponName wn = (WeaponName)value;
					int hud;
					int rank;
					
					// For example, if PISTOL is the first unlisted weapon reached, it gets HUD 6
					// and rank 7, and the next unlisted one gets 7 and 8.
					if (!weaponToHUDIndex.TryGetValue(wn, out hud)) {
						weaponToHUDIndex[wn] = hud = ++maxHUD;
					}
					if (!weaponToRank.TryGetValue(wn, out rank)) {
						weaponToRank[wn] = rank = ++maxRank;
					}
					
					// Both inverse maps are filled for every non-zero weapon, fixed or appended.
					weaponRankToHUDIndex[rank] = hud;
					weaponHUDIndexToRank[hud] = rank;
				}
			}
		}
	}
}
