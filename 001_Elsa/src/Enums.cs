/*
 * Declares six internal enums in the Elsa namespace; two have four members and four have three.
 */
using System.Runtime.CompilerServices;
namespace Elsa
{
	internal enum N
	{
		A,
		a,
		B,
		b
	}
}
namespace Elsa
{
	internal enum R
	{
		A,
		a,
		B,
		b
	}
}
namespace Elsa
{
	internal enum U
	{
		A,
		a,
		B
	}
}
namespace Elsa
{
	internal enum g
	{
		A,
		a,
		B
	}
}
namespace Elsa
{
	internal enum h
	{
		A,
		a,
		B
	}
}
namespace Elsa
{
	internal enum j
	{
		A,
		a,
		B
	}
}
