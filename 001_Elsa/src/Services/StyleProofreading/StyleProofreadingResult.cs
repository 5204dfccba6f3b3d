/*
 * Carries the outcome of a proofreading run: a list of issues that starts empty, plus an optional
 * error message that stays null until set.
 */
using System.Collections.Generic;

namespace Elsa.Services.StyleProofreading;

public sealed class StyleProofreadingResult
{
	private List<StyleProofreadingIssue> issues = new List<StyleProofreadingIssue>();

	private string? error;

	public List<StyleProofreadingIssue> Issues
	{
		get
		{
			return issues;
		}
		set
		{
			issues = value;
		}
	}

	public string? Error
	{
		get
		{
			return error;
		}
		set
		{
			error = value;
		}
	}
}
