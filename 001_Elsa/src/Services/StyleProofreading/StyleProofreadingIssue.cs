/*
 * Holds one proofreading finding as a mutable record: strings for its kind, font script, target
 * and labels, its text with actual and expected values, an optional expected font name and size,
 * and integer offsets for the issue, an optional fix span and the paragraph. Each property just
 * reads and writes its backing field.
 */
namespace Elsa.Services.StyleProofreading;

public sealed class StyleProofreadingIssue
{
	/// <summary>
	/// String fields start as empty rather than null, so an issue that never sets them still
	/// returns usable strings.
	/// </summary>
	private string id = string.Empty;

	private string kind = string.Empty;

	private string fontScript = string.Empty;

	private string target = string.Empty;

	private string targetLabel = string.Empty;

	private string articleLabel = string.Empty;

	private string text = string.Empty;

	private string actual = string.Empty;

	private string expected = string.Empty;

	/// <summary>
	/// The expected font name and size stay null until assigned, which separates "no expectation"
	/// from an empty name or a zero size.
	/// </summary>
	private string? expectedFontName;

	private float? expectedFontSize;

	private string revisionKind = string.Empty;

	/// <summary>
	/// Start, End, ParagraphStart and ParagraphEnd default to 0, while FixStart and FixEnd default
	/// to null, so a missing fix span can be told apart from one at offset 0.
	/// </summary>
	private int start;

	private int end;

	private int? fixStart;

	private int? fixEnd;

	private int paragraphStart;

	private int paragraphEnd;

	public string Id
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}

	public string Kind
	{
		get
		{
			return kind;
		}
		set
		{
			kind = value;
		}
	}

	public string FontScript
	{
		get
		{
			return fontScript;
		}
		set
		{
			fontScript = value;
		}
	}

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

	public string TargetLabel
	{
		get
		{
			return targetLabel;
		}
		set
		{
			targetLabel = value;
		}
	}

	public string ArticleLabel
	{
		get
		{
			return articleLabel;
		}
		set
		{
			articleLabel = value;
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

	public string Actual
	{
		get
		{
			return actual;
		}
		set
		{
			actual = value;
		}
	}

	public string Expected
	{
		get
		{
			return expected;
		}
		set
		{
			expected = value;
		}
	}

	public string? ExpectedFontName
	{
		get
		{
			return expectedFontName;
		}
		set
		{
			expectedFontName = value;
		}
	}

	public float? ExpectedFontSize
	{
		get
		{
			return expectedFontSize;
		}
		set
		{
			expectedFontSize = value;
		}
	}

	public string RevisionKind
	{
		get
		{
			return revisionKind;
		}
		set
		{
			revisionKind = value;
		}
	}

	/// <summary>
	/// No ordering between start and end values is checked here; any pair the caller assigns is
	/// kept exactly as given.
	/// </summary>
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

	public int? FixStart
	{
		get
		{
			return fixStart;
		}
		set
		{
			fixStart = value;
		}
	}

	public int? FixEnd
	{
		get
		{
			return fixEnd;
		}
		set
		{
			fixEnd = value;
		}
	}

	public int ParagraphStart
	{
		get
		{
			return paragraphStart;
		}
		set
		{
			paragraphStart = value;
		}
	}

	public int ParagraphEnd
	{
		get
		{
			return paragraphEnd;
		}
		set
		{
			paragraphEnd = value;
		}
	}
}
