using System.Collections;
using UnityEngine;

namespace ActionEngine
{
	public static class CoroutineExtensions
	{
		/// <summary>
		/// Starts routine on behaviour as a Coroutine that can be paused, resumed and canceled and
		/// that ends when routine yields a T.
		/// </summary>
		public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour behaviour, IEnumerator routine)
		{
			return new Coroutine<T>(behaviour, routine);
		}
	}
}
