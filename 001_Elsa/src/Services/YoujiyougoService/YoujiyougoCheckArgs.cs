using System.Collections.Generic;

namespace Elsa.Services.YoujiyougoService;

/// <summary>
/// The paragraphs to check for youjiyougo (word and spelling usage), in document order; the
/// answer's spans name them by index.
/// </summary>
public class YoujiyougoCheckArgs
{
    public YoujiyougoCheckArgs(List<string> paragraphs)
    {
        Paragraphs = paragraphs;
    }

    public List<string> Paragraphs { get; }
}
