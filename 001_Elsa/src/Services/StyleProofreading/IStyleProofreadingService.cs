/*
 * Style proofreading contract: CheckAsync checks Flat OPC XML against settings,
 * ImportDocumentSettingsAsync returns settings for such XML, and FixIssue and SelectIssue act on
 * one issue in a Word document.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Elsa.Services.StyleProofreading;

public interface IStyleProofreadingService
{
    /// <summary>
    /// The parsed document and both paragraph lists may be passed as null.
    /// </summary>
    Task<StyleProofreadingResult> CheckAsync(string flatOpcXml, StyleProofreadingSettings settings, OOXmlParserService.OOXmlDocument? parsedDocument, IReadOnlyList<Elsa.Models.VirtualParagraph>? virtualParagraphs, IReadOnlyList<StyleProofreadingRuntimeParagraph>? runtimeParagraphs, System.Threading.CancellationToken cancellationToken);
    Task<StyleProofreadingSettings> ImportDocumentSettingsAsync(string flatOpcXml, System.Threading.CancellationToken cancellationToken);
    void FixIssue(Microsoft.Office.Interop.Word.Document document, StyleProofreadingIssue issue);
    void SelectIssue(Microsoft.Office.Interop.Word.Document document, StyleProofreadingIssue issue);
}
