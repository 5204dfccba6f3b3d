using System.Collections.Generic;

namespace Elsa.Models;

/**
 * <summary>
 * Represents an OOXml paragraph.
 * </summary>
 */
public class OOXmlParagraph
{
    /**
     * <summary>
     * The ID of the paragraph.
     * </summary>
     */
    public int? ParaID { get; set; }
    /**
     * <summary>
     * The list of deleted texts in the paragraph.
     * </summary>
     */
    public List<OOXmlDeletedText> DeletedTexts { get; set; }
    /**
     * <summary>
     * The text of the paragraph.
     * </summary>
     */
    public string Text { get; set; }
}
