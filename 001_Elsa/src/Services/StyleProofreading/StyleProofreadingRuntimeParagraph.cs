/*
 * Describes one paragraph for proofreading: its target, its text, start and end offsets, and a
 * flag with a list of runtime text ranges. All properties are plain read-write wrappers over their
 * fields.
 */
using System.Collections.Generic;

namespace Elsa.Services.StyleProofreading;

public sealed class StyleProofreadingRuntimeParagraph
{
	private string target = string.Empty;

	private string text = string.Empty;

	private int start;

	private int end;

	private bool useRuntimeTextRanges;

	/// <summary>
	/// Defaults to an empty list, so callers can iterate TextRanges without a null check. The flag
	/// defaults to false.
	/// </summary>
	private IReadOnlyList<StyleProofreadingRuntimeTextRange> textRanges = new List<StyleProofreadingRuntimeTextRange>();

	public string Target
	{
		get
		{
			return target;
		}
		set
		{
			target = value;
		}
	}

	public string Text
	{
		get
		{
			return text;
		}
		set
		{
			text = value;
		}
	}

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

	public bool UseRuntimeTextRanges
	{
		get
		{
			return useRuntimeTextRanges;
		}
		set
		{
			useRuntimeTextRanges = value;
		}
	}

	public IReadOnlyList<StyleProofreadingRuntimeTextRange> TextRanges
	{
		get
		{
			return textRanges;
		}
		set
		{
			textRanges = value;
		}
	}
}
