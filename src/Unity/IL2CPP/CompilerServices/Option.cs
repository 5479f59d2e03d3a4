/*
 * The explicit 1 on NullChecks makes the other two values 2 and 3.
 */
namespace Unity.IL2CPP.CompilerServices
{
	public enum Option
	{
		NullChecks = 1,
		ArrayBoundsChecks,
		DivideByZeroChecks
	}
}
