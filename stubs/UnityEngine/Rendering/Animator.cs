// Stand-in for UnityEngine's Animator (the engine is not here): keeps its parameters (bools, floats, triggers), its speed and the
// state it is in. There are no animation clips or transitions here: the state changes only by Play. A controller (set by the start)
// names the states of layer 0; the first is where the animator starts.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine {
	public class RuntimeAnimatorController : Object {
		// Layer 0's states by name; the first is the default state.
		public string[] states = new string[0];
	}

	public struct AnimatorStateInfo {
		int m_ShortNameHash;

		internal AnimatorStateInfo(int shortNameHash) {
			m_ShortNameHash = shortNameHash;
		}

		// Animator.StringToHash of the state's name.
		public int shortNameHash {
			get { return m_ShortNameHash; }
		}
	}

	public class Animator : Behaviour {
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;
		public bool logWarnings = true;

		[NonSerialized] Dictionary<int, float> floats = new Dictionary<int, float>();
		[NonSerialized] Dictionary<int, bool> bools = new Dictionary<int, bool>();
		[NonSerialized] int? currentState;

		// A number for a name, the same for the same name: the CRC-32 of its UTF-8 bytes.
		public static int StringToHash(string name) {
			return (int)(Crc32.Update(0xFFFFFFFFu, Encoding.UTF8.GetBytes(name ?? "")) ^ 0xFFFFFFFFu);
		}

		public void SetBool(string name, bool value) {
			SetBool(StringToHash(name), value);
		}

		public void SetBool(int id, bool value) {
			bools[id] = value;
		}

		public bool GetBool(int id) {
			bool value;
			return bools.TryGetValue(id, out value) && value;
		}

		public void SetFloat(string name, float value) {
			SetFloat(StringToHash(name), value);
		}

		public void SetFloat(int id, float value) {
			floats[id] = value;
		}

		public float GetFloat(int id) {
			float value;
			return floats.TryGetValue(id, out value) ? value : 0f;
		}

		// A trigger stays set until a transition would use it; there are no transitions here.
		public void SetTrigger(string name) {
			SetTrigger(StringToHash(name));
		}

		public void SetTrigger(int id) {
			bools[id] = true;
		}

		public bool HasState(int layerIndex, int stateID) {
			if (layerIndex != 0 || runtimeAnimatorController == null) return false;
			foreach (string state in runtimeAnimatorController.states) {
				if (StringToHash(state) == stateID) return true;
			}
			return false;
		}

		// Goes to the state when the controller has it (else warns, when logWarnings is on).
		public void Play(int stateNameHash) {
			if (!HasState(0, stateNameHash)) {
				if (logWarnings) Debug.LogWarning("Animator.Play: state " + stateNameHash + " could not be found on " + name);
				return;
			}
			currentState = stateNameHash;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
			if (currentState.HasValue) return new AnimatorStateInfo(currentState.Value);
			if (runtimeAnimatorController != null && runtimeAnimatorController.states.Length > 0) {
				return new AnimatorStateInfo(StringToHash(runtimeAnimatorController.states[0]));
			}
			return new AnimatorStateInfo(0);
		}
	}
}
