using System.Collections;
using UnityEngine;

namespace ActionEngine
{
	/// <summary>
	/// A coroutine that can be paused, resumed and canceled from outside. It steps its routine on
	/// the MonoBehaviour that started it, passing each yield on to the engine, and ends when the
	/// routine ends, when it is canceled, or when the routine yields its result, a T.
	/// </summary>
	public class Coroutine<T>
	{
		public UnityEngine.Coroutine coroutine;

		private IEnumerator routine;
		private bool paused;
		private bool canceled;

		public Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.routine = routine;
			coroutine = owner.StartCoroutine(Run());
		}

		/// <summary>
		/// The routine is not stepped again until Resume; the engine waits a frame at a time.
		/// </summary>
		public void Pause()
		{
			paused = true;
		}

		public void Resume()
		{
			paused = false;
		}

		public void Cancel()
		{
			canceled = true;
		}

		private IEnumerator Run()
		{
			while (!canceled)
			{
				if (paused)
				{
					yield return null;
					continue;
				}
				if (!routine.MoveNext() || routine.Current is T)
				{
					yield break;
				}
				yield return routine.Current;
			}
		}
	}
}
