/*
 * Holds the font expectations for one target: a Japanese font name, an alphanumeric font name and
 * a font size. Each stays null until set.
 */
namespace Elsa.Services.StyleProofreading;

public sealed class StyleProofreadingTargetSettings
{
	private string? japaneseFontName;

	private string? alphaNumericFontName;

	private float? fontSize;

	public string? JapaneseFontName
	{
		get
		{
			return japaneseFontName;
		}
		set
		{
			japaneseFontName = value;
		}
	}

	public string? AlphaNumericFontName
	{
		get
		{
			return alphaNumericFontName;
		}
		set
		{
			alphaNumericFontName = value;
		}
	}

	public float? FontSize
	{
		get
		{
			return fontSize;
		}
		set
		{
			fontSize = value;
		}
	}
}
