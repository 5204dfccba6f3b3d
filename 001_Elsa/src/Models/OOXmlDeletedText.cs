/*
 * Holds a deleted text's offset range; the range constructor starts Text empty rather than null.
 */
using System;

namespace Elsa.Models;

public struct OOXmlDeletedText
{
    public OffsetRange Range { get; set; }
    public string Text { get; set; }

    public OOXmlDeletedText(OffsetRange range)
    {
        Range = range;
        Text = string.Empty;
    }
}
