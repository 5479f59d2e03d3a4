/*
 * Reads and writes a reflected property's value on a given object.
 */
using System.Reflection;

namespace Carbon.Core.Utility
{
	public interface IPropertyAccessor
	{
		PropertyInfo PropertyInfo { get; }

		object GetValue(object source);
		void SetValue(object source, object value);
	}
}
