// Stand-in for Unity's coroutines (the engine is not here): an iterator stack stepped by the frame loop of Host.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class YieldInstruction {
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction {
	}

	public sealed class Coroutine : YieldInstruction {
		internal enum Wait { Frame, Time, EndOfFrame, Routine }

		internal MonoBehaviour owner;
		internal bool done;
		internal Wait wait;
		internal float resumeAt;
		internal int startedFrame;
		Coroutine waitingFor;
		Stack<IEnumerator> stack = new Stack<IEnumerator>();

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			stack.Push(routine);
		}

		internal bool Runs(IEnumerator routine) {
			return stack.Contains(routine);
		}

		internal void Stop() {
			done = true;
			stack.Clear();
			owner.coroutines.Remove(this);
		}

		internal bool Ready(Wait phase) {
			if (done) return false;
			switch (wait) {
				case Wait.Frame: return phase == Wait.Frame && startedFrame != Time.frameCount;
				case Wait.Time: return phase == Wait.Frame && Time.time >= resumeAt;
				case Wait.Routine: return phase == Wait.Frame && waitingFor.done;
				default: return phase == wait;
			}
		}

		internal void Advance() {
			startedFrame = Time.frameCount;
			while (!done && stack.Count > 0) {
				IEnumerator top = stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					Stop();
					return;
				}
				if (done) return;
				if (!more) {
					stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator) {
					stack.Push((IEnumerator)current);
					continue;
				}
				if (current is Coroutine) {
					Coroutine other = (Coroutine)current;
					if (other.done) continue;
					waitingFor = other;
					wait = Wait.Routine;
				} else if (current is WaitForSeconds) {
					wait = Wait.Time;
					resumeAt = Time.time + ((WaitForSeconds)current).seconds;
				} else if (current is WaitForEndOfFrame) {
					wait = Wait.EndOfFrame;
				} else {
					wait = Wait.Frame;
				}
				return;
			}
			if (!done) Stop();
		}
	}
}
