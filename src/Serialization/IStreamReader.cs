/*
 * Disposable reader of T items from an opened Stream: one item, a counted range, or an uncounted
 * range.
 */
using System;
using System.IO;
using Carbon.Core.Collections;

namespace Carbon.Core.Serialization
{
	public interface IStreamReader<T> : IDisposable
	{
		void Open(Stream stream);
		void Close();

		T Read();
		T[] ReadRange(int count);
		T[] ReadRange();
	}
}
