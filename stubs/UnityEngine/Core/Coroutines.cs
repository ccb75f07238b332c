// Stand-in for Unity: coroutines and yield instructions (Coroutine, WaitForSeconds, WaitUntil, ...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator Root;
		internal string MethodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal Func<bool> waiting;
		internal Coroutine waitingOn;
		internal bool endOfFrame, done;
		internal int readyFrame;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		double until = -1;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (until < 0) until = Time.realtimeSinceStartupAsDouble + waitTime - 1e-6;
				if (Time.realtimeSinceStartupAsDouble < until) return true;
				until = -1;
				return false;
			}
		}
		public override void Reset() { until = -1; }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }
		internal void Finish() { isDone = true; }
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> all = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var c = new Coroutine { owner = owner, Root = routine, MethodName = methodName };
			c.stack.Push(routine);
			all.Add(c);
			Advance(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (var c in all.ToArray())
				if (c.owner == (object)owner && !c.done && which(c)) c.done = true;
			all.RemoveAll(c => c.done);
		}

		internal static void StopAll(MonoBehaviour owner) { Stop(owner, c => true); }

		static bool Alive(Coroutine c) { return !c.done && !c.owner.destroyed && c.owner.go.activeInHierarchy; }

		// Steps the routine until it yields something that makes it wait.
		static void Advance(Coroutine c)
		{
			c.waiting = null; c.waitingOn = null; c.endOfFrame = false; c.readyFrame = 0;
			while (true)
			{
				if (!Alive(c)) { c.done = true; return; }
				var top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c.done = true; return; }
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) { c.done = true; return; }
					continue;
				}
				var y = top.Current;
				switch (y)
				{
					case null: c.readyFrame = Time.frameCount + 1; return;
					case WaitForSeconds w:
						double until = Time.timeAsDouble + w.seconds - 1e-6;
						c.waiting = () => Time.timeAsDouble >= until; return;
					case WaitForEndOfFrame _: c.endOfFrame = true; return;
					case Coroutine other: if (other.done) continue; c.waitingOn = other; c.waiting = () => other.done; return;
					case AsyncOperation op: if (op.isDone) { c.readyFrame = Time.frameCount + 1; return; } c.waiting = () => op.isDone; return;
					case CustomYieldInstruction cy: if (!cy.keepWaiting) continue; c.waiting = () => !cy.keepWaiting; return;
					case IEnumerator nested: c.stack.Push(nested); continue;
					// WaitForFixedUpdate ends up here and, like null, resumes on the next frame in
					// the pass after Update. Unity resumes it right after the next physics step.
					default: c.readyFrame = Time.frameCount + 1; return;
				}
			}
		}

		// A routine waiting on a finished one goes on in the same frame, as in Unity.
		static void Resume(Coroutine finished)
		{
			foreach (var w in all.ToArray())
				if (w.waitingOn == finished && !w.done) { Advance(w); if (w.done) Resume(w); }
		}

		internal static void Run(bool endOfFrame)
		{
			foreach (var c in all.ToArray())
			{
				if (c.done) continue;
				if (!Alive(c)) { c.done = true; continue; }
				if (c.endOfFrame != endOfFrame) continue;
				if (!endOfFrame)
				{
					if (c.readyFrame > Time.frameCount) continue;
					bool go;
					try { go = c.waiting == null || c.waiting(); }
					catch (Exception e) { Debug.LogException(e); c.done = true; continue; }
					if (!go) continue;
				}
				Advance(c);
				if (c.done) Resume(c);
			}
			all.RemoveAll(c => c.done);
		}
	}
}
