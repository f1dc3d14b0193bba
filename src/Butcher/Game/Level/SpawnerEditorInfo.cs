/*
 * Declares an empty MonoBehaviour component that holds no fields and defines no behaviour.
 */
using UnityEngine;

namespace Butcher.Game.Level
{
	public class SpawnerEditorInfo : MonoBehaviour
	{

	}
}
