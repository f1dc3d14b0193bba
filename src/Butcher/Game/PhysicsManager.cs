/*
 * Holds the physics materials set in the Inspector and exposes them through a static Instance,
 * which stays null until Awake runs and then points at the last-awakened object.
 */
using System;

using UnityEngine;

namespace Butcher.Game
{
	public class PhysicsManager : MonoBehaviour
	{
		private static PhysicsManager instance;
		public static PhysicsManager Instance { get { return instance; } }

		[Serializable]
		public class MaterialSet
		{
			public PhysicMaterial standard;
			public PhysicMaterial flesh;
			public PhysicMaterial gib;
			public PhysicMaterial lava;
		}

		public MaterialSet materials = new MaterialSet();

		private PhysicsManager()
		{
		}

		private void Awake()
		{
			instance = this;
		}
	}
}
