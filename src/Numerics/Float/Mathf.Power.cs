// Left out of the build: an overload of Mathf moved here verbatim. Nothing calls it, and the Power class that it
// forwards to stands in no file.
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Float
{
	public static partial class Mathf
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool BigEnough(float value, float powerOrder) => Power.BigEnough(value, powerOrder);
	}
}
