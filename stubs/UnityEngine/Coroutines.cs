// Stand-in for the game engine: coroutines and what they can wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// Work that finishes later (a level load, an unload of unused assets).
	public class AsyncOperation : YieldInstruction
	{
		internal bool done;

		public bool isDone
		{
			get { return done; }
		}

	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly string methodName;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		object waitingOn;
		int yieldedFrame;
		float resumeAt;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal void Stop()
		{
			if (done)
				return;
			done = true;
			owner.coroutines.Remove(this);
			EngineLoop.RemoveCoroutine(this);
		}

		// Runs the routine up to its next yield.
		internal void Step()
		{
			EngineLoop.AddCoroutine(this);
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (done)
					return;
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0)
					{
						Stop();
						return;
					}
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					stack.Push(nested);
					continue;
				}
				waitingOn = y;
				yieldedFrame = Time.frameCount;
				WaitForSeconds w = y as WaitForSeconds;
				if (w != null)
					resumeAt = Time.time + w.seconds;
				return;
			}
		}

		internal bool WaitsForEndOfFrame
		{
			get { return waitingOn is WaitForEndOfFrame; }
		}

		// Whether the thing it waits on is over (for the coroutine pass of the frame).
		internal bool Ready()
		{
			object w = waitingOn;
			if (w is WaitForEndOfFrame)
				return false;
			if (w is WaitForSeconds)
				return Time.time >= resumeAt;
			Coroutine c = w as Coroutine;
			if (c != null)
				return c.done;
			AsyncOperation op = w as AsyncOperation;
			if (op != null)
				return op.isDone;
			WWW www = w as WWW;
			if (www != null)
				return www.isDone;
			return Time.frameCount > yieldedFrame;
		}
	}
}
