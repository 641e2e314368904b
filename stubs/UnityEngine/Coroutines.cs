// Stands in for the engine's coroutine types: YieldInstruction, WaitForSeconds, WaitForEndOfFrame,
// WaitForFixedUpdate, Coroutine and CustomYieldInstruction. Engine.Step runs them.
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object waitFor;      // Coroutine, CustomYieldInstruction/IEnumerator being waited on, or null
		internal float resumeTime;    // WaitForSeconds: scaled time to resume at
		internal int frame;           // frame of the last yield: resumes on a later frame
		internal bool endOfFrame, done;
		internal Coroutine() { }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
}
