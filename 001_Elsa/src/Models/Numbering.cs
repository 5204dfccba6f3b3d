namespace Elsa.Models;

/// <summary>
/// The position of a provision in a statute-style hierarchy: its article (条), paragraph (項) and
/// item (号) numbers. A stage that is absent is null.
/// </summary>
public class Numbering
{
    /// <summary>
    /// 条
    /// </summary>
    public NumberingBranch? Jou { get; set; }

    /// <summary>
    /// 項
    /// </summary>
    public NumberingBranch? Kou { get; set; }

    /// <summary>
    /// 号
    /// </summary>
    public NumberingBranch? Gou { get; set; }
}

/// <summary>
/// One stage of a Numbering: its number and, for a branch number such as 第3条の2, the branch.
/// </summary>
public class NumberingBranch
{
    public NumberingBranch(NumberingElement number)
    {
        Number = number;
    }

    public NumberingElement Number { get; }

    /// <summary>
    /// The branch number (の2), null when there is none.
    /// </summary>
    public NumberingElement? Branch { get; set; }

    /// <summary>
    /// True when this stage is an article (条).
    /// </summary>
    public bool IsJou { get; set; }
}

/// <summary>
/// A number as written in the document and its value: "三" and 3.
/// </summary>
public class NumberingElement
{
    public NumberingElement(string text, int num)
    {
        Text = text;
        Num = num;
    }

    public string Text { get; }

    public int Num { get; }
}

/// <summary>
/// A paragraph's numbering, kept by the paragraph's ID for the numbering matcher.
/// </summary>
public class NumberedParagraph
{
    public Numbering? Numbering { get; set; }
}
