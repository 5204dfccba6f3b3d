/*
 * Holds a start and end offset pair. Both default to 0 and are stored without any range check.
 */
namespace Elsa.Services.StyleProofreading;

public sealed class StyleProofreadingRuntimeTextRange
{
	private int start;

	private int end;

	public int Start
	{
		get
		{
			return start;
		}
		set
		{
			start = value;
		}
	}

	public int End
	{
		get
		{
			return end;
		}
		set
		{
			end = value;
		}
	}
}
