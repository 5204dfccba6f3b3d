namespace Elsa.Forms.OutlineForm;

/// <summary>
/// Routes of the outline page: the outline (table of contents) of the document's numbered
/// headings, the indents of its numbered paragraphs, and the outline of its references.
/// </summary>
public enum OutlineRouteType
{
    Outline,
    Indent,
    ReferenceOutline,
}
