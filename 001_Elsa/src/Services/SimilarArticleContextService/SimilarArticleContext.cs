namespace Elsa.Services.SimilarArticleContextService;

/// <summary>
/// The passage whose similar articles are looked up: the document chunks a selection falls in.
/// </summary>
/// <param name="Start">Where the first of those chunks begins in the document.</param>
/// <param name="End">Where the last of them ends.</param>
/// <param name="Text">Their text, which the similar-article pane searches with.</param>
public sealed record SimilarArticleContext(int Start, int End, string Text);
