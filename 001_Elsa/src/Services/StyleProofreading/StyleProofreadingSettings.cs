/*
 * Groups font settings for four targets: body, table, footnote and endnote. Each target is its own
 * StyleProofreadingTargetSettings, and a new instance creates all four up front, so no property
 * starts null. CreateDefault builds an instance with a fresh object for every target.
 */
namespace Elsa.Services.StyleProofreading;

public sealed class StyleProofreadingSettings
{
	public StyleProofreadingTargetSettings Body
	{
		get
		{
			return body;
		}
		set
		{
			body = value;
		}
	}

	public StyleProofreadingTargetSettings Table
	{
		get
		{
			return table;
		}
		set
		{
			table = value;
		}
	}

	public StyleProofreadingTargetSettings Footnote
	{
		get
		{
			return footnote;
		}
		set
		{
			footnote = value;
		}
	}

	public StyleProofreadingTargetSettings Endnote
	{
		get
		{
			return endnote;
		}
		set
		{
			endnote = value;
		}
	}

	private StyleProofreadingTargetSettings body = new StyleProofreadingTargetSettings();

	private StyleProofreadingTargetSettings table = new StyleProofreadingTargetSettings();

	private StyleProofreadingTargetSettings footnote = new StyleProofreadingTargetSettings();

	private StyleProofreadingTargetSettings endnote = new StyleProofreadingTargetSettings();

	/// <summary>
	/// Body and Table get explicit nulls for both font names and the size. A new target settings
	/// object already holds those values, so all four targets come back with every value null.
	/// </summary>
	public static StyleProofreadingSettings CreateDefault()
	{
		return new StyleProofreadingSettings
		{
			Body = new StyleProofreadingTargetSettings
			{
				JapaneseFontName = null,
				AlphaNumericFontName = null,
				FontSize = null
			},
			Table = new StyleProofreadingTargetSettings
			{
				JapaneseFontName = null,
				AlphaNumericFontName = null,
				FontSize = null
			},
			Footnote = new StyleProofreadingTargetSettings(),
			Endnote = new StyleProofreadingTargetSettings()
		};
	}
}
