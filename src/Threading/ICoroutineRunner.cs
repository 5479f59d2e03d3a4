using System.Collections;

namespace Carbon.Core.Threading
{
	/// <summary>
	/// This is an <see cref="DependencyInjection.InjectionKernel"/> injectable abstraction for Unity MonoBehaviour.StartCoroutine
	/// </summary>
	public interface ICoroutineRunner
	{
		void StartCoroutine(IEnumerator coroutine);
		void StopCoroutine(IEnumerator coroutine);
	}
}
