/*
 * Checks a parsed OOXML document for numbering-sequence issues, and fixes or selects a given issue
 * in the Word interop document.
 */
using Elsa.Services.OOXmlParserService;
using Microsoft.Office.Interop.Word;

namespace Elsa.Services.NumberingSequenceCheckService;

public interface INumberingSequenceCheckService
{
    NumberingSequenceCheckResult Check(OOXmlDocument parsedDocument);

    void FixIssue(Document document, NumberingSequenceIssue issue);

    void SelectIssue(Document document, NumberingSequenceIssue issue);
}
