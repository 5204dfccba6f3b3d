using System.Runtime.CompilerServices;
namespace A
{
	/// <summary>
	/// The enums in this file share member names that differ only by case, such as A and a.
	/// </summary>
	internal enum N
	{
		A,
		a,
		B,
		b
	}
}
namespace A
{
	internal enum R
	{
		A,
		a,
		B,
		b
	}
}
namespace A
{
	internal enum U
	{
		A,
		a,
		B
	}
}
namespace A
{
	internal enum g
	{
		A,
		a,
		B
	}
}
namespace A
{
	internal enum h
	{
		A,
		a,
		B
	}
}
namespace A
{
	internal enum j
	{
		A,
		a,
		B
	}
}
