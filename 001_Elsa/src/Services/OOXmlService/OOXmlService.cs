/*
 * Builds a parsed OOXML document model from the current Word document and publishes the document's
 * XML to subscribers. PushDocumentXmlUpdateAsync first tries to parse a saved file from the
 * loader. If there is no saved file, or parsing it gives no value, it falls back to the loader's
 * flat XML: it sanitizes that XML, reads it through once, pushes it to SubscribeXml listeners and
 * then parses it. Two behavior subjects hold the latest XML string and the latest (document,
 * token) pair, so a new subscriber gets the current value at once; Dispose completes both. The
 * static helpers walk a paragraph or table element in document order, splitting its text into kept
 * text and tracked deletions with character offsets. They recurse into table cells and share a set
 * of processed elements between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

using Elsa.Logging;
using Elsa.Models;
using Elsa.OpenTelemetry;
using Elsa.Services.OOXmlParserService;
using Elsa.Utils;

using Microsoft.Extensions.Logging;

using R3;

using OOXmlParagraph = Elsa.Models.OOXmlParagraph;

namespace Elsa.Services.OOXmlService;

public class OOXmlService : IOOXmlService, IDisposable
{
  private static readonly XNamespace WPNamespace = Strings.wpNamespace;
  private static readonly XNamespace WNNamespace = Strings.wordNamespace;
  private static readonly XNamespace W16EXNamespace = Strings.w16exNamespace;
  private readonly IXmlLoader _xmlLoader;
  private readonly ILogger? _logger;
  private readonly IOOXmlParserService _ooxmlParserService;
  /// <summary>
  /// Starts at OOXmlDocument.Default with no token; being a behavior subject, each SubscribeAsync
  /// caller receives the latest pair as soon as it subscribes.
  /// </summary>
  private readonly BehaviorSubject<(OOXmlDocument document, CancellationToken cancellationToken)> _OOXmlUpdatedSubject = new((OOXmlDocument.Default, CancellationToken.None));
  /// <summary>
  /// Starts empty, so a SubscribeXml caller that subscribes before any push first receives an empty
  /// string.
  /// </summary>
  private readonly BehaviorSubject<string> _xmlUpdatedSubject = new(string.Empty);

  /// <summary>
  /// Convenience overload that builds its own parser service instead of taking one.
  /// </summary>
  public OOXmlService(IXmlLoader loader) :
    this(loader, new OOXmlParserService.OOXmlParserService())
  {
  }

  public OOXmlService(IXmlLoader loader,
    IOOXmlParserService ooxmlParserService)
  {
    _xmlLoader = loader;
    _ooxmlParserService = ooxmlParserService;
    // The logger comes from the shared ElsaLogger instance rather than from a constructor
    // argument.
    _logger = ElsaLogger.Instance.CreateLogger<OOXmlService>();

  }

  public void Dispose()
  {
    // Completing before disposing lets current subscribers see OnCompleted before the subject is
    // torn down.
    _OOXmlUpdatedSubject.OnCompleted();
    _OOXmlUpdatedSubject.Dispose();

    _xmlUpdatedSubject.OnCompleted();
    _xmlUpdatedSubject.Dispose();
  }

  public IDisposable SubscribeXml(Action<string> onXmlUpdated)
  {
    // Disposing the returned subscription stops delivery to onXmlUpdated.
    return _xmlUpdatedSubject.AsObservable()
                          .Subscribe(onXmlUpdated);
  }

  /// <summary>
  /// The result comes from the saved file when that parse has a value, otherwise from parsing the
  /// flat XML. Only the flat-XML path notifies SubscribeXml listeners.
  /// </summary>
  internal async Task<OOXmlParserService.OOXmlDocument?> PushDocumentXmlUpdateAsync(CancellationToken cancellationToken = default)
  {
    using var _ = Instrumentation.Instance.StartActivity(nameof(PushDocumentXmlUpdateAsync));
    string? path = await _xmlLoader
      .TryGetSavedDocumentPathAsync(cancellationToken)
      .ConfigureAwait(false);

    // A null path means there is no saved file, and the code goes straight to the flat XML.
    if (path is not null)
    {
      var doc = await _ooxmlParserService.ParseOOXmlFileAsync(path, cancellationToken).ConfigureAwait(false);
      if (doc.HasValue)
      {
        return doc;
      }
      _logger?.LogWarning("文件解析OOXml為null");
    }
    string flatXml = await _xmlLoader.GetFlatXml(cancellationToken).ConfigureAwait(false);
    // The XML is sanitized once, so the read check, the published string and the final parse all
    // use the same text.
    string parserXml = flatXml.SanitizeXmlString();

    try
    {
      // The full read runs on the thread pool. An XmlException, or a cancellation before the task
      // starts, skips the publish below and is only logged.
      await Task.Run(() => ReadXml(parserXml), cancellationToken)
       .ConfigureAwait(false);

      // Listeners get the XML only after it has read through without an exception.
      _xmlUpdatedSubject.OnNext(parserXml);
    }
    catch (Exception ex)
    {
      _logger?.LogWarning(ex, "文件測試解析有誤");
    }
    // Parsing runs whether or not the read check passed, so malformed XML still reaches the
    // parser.
    return await _ooxmlParserService.ParseOOXmlAsync(parserXml, cancellationToken).ConfigureAwait(false);
  }

  private static void ReadXml(string xml)
  {
    // Ignore skips a DOCTYPE instead of throwing on it, which the default Prohibit setting would
    // do.
    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, };

    using (StringReader stringReader = new StringReader(xml))
    using (XmlReader xmlReader = XmlReader.Create(stringReader, settings))
    {
      // Nodes are read and discarded; the only effect is that XmlReader throws when it meets
      // malformed markup.
      while (xmlReader.Read())
      {
        // empty loop
      }
    }
  }

  /// <summary>
  /// 合併相鄰的 deletedTexts, 使得在與段落重複的問題能被解決
  /// </summary>
  private static List<OOXmlDeletedText> MergeAdjacentDeletions(List<OOXmlDeletedText> deletions)
  {
    if (deletions.Count <= 1)
    {
      // With zero or one item the same list instance is returned, not a copy.
      return deletions;
    }

    List<OOXmlDeletedText> result = new List<OOXmlDeletedText>();
    // current collects a run of touching ranges until a gap appears.
    OOXmlDeletedText current = deletions[0];

    // Example: [0,3) "abc", [3,5) "de", [7,9) "fg" become [0,5) "abcde" and [7,9) "fg". Only an
    // End exactly equal to the next Start merges, and items are taken in list order, so
    // overlapping or unordered ranges stay separate.
    for (int i = 1; i < deletions.Count; i++)
    {
      // 檢查當前刪除和下一個刪除是否相鄰
      if (current.Range.End == deletions[i].Range.Start)
      {
        // 合併相鄰的刪除
        OOXmlDeletedText merged = new OOXmlDeletedText
        {
          Range = new OffsetRange(current.Range.Start, deletions[i].Range.End),
          Text = current.Text + deletions[i].Text
        };
        current = merged;
      }
      else
      {
        // 不相鄰，保存當前刪除並移動到下一個
        result.Add(current);
        current = deletions[i];
      }
    }

    // 添加最後一個刪除
    result.Add(current);

    return result;
  }

  public IDisposable SubscribeAsync(Action<(OOXmlDocument document, CancellationToken cancellationToken)> onOOXmlUpdated)
  {
    // Consecutive pairs whose documents the comparer treats as equal are dropped; the token plays
    // no part in the comparison, so a new token with an equal document is not delivered.
    return _OOXmlUpdatedSubject.AsObservable()
      .DistinctUntilChangedBy(tuple => tuple.document, new OOXmlDocumentEqualityComparer())
      .Subscribe(onOOXmlUpdated);
  }

  /// <summary>
  /// 檢查元素是否在已刪除的行內
  /// </summary>
  private static bool IsInDeletedRow(XElement element)
  {
    // 直接是已刪除的行
    if (element.Attribute(WNNamespace + "del") != null)
    {
      // The checks run in order and return at the first match. A w:del attribute counts by its
      // presence alone, whatever its value.
      return true;
    }

    // 父元素鏈中有已刪除的行
    if (element.Ancestors().FirstOrDefault(e => e.Attribute(WNNamespace + "del") != null) != null)
    {
      // This looks at every ancestor up to the root, not just the parent.
      return true;
    }

    // 父元素鏈中有刪除標記
    if (element.Ancestors(WNNamespace + "del").FirstOrDefault() != null)
    {
      return true;
    }

    // 元素本身是刪除元素
    if (element.Name == WNNamespace + "del")
    {
      return true;
    }

    // 元素是範圍起始元素，且包含刪除元素
    if (element.Name == WNNamespace + "perRangeStart")
    {
      // For range-start, row, range-end and cell elements, the marker is looked for anywhere under
      // the property child (perRangeStartPr, trPr, perRangeEndPr, tcPr), not on the element
      // itself.
      var startPr = element.Element(WNNamespace + "perRangeStartPr");
      if (startPr != null && startPr.Descendants(WNNamespace + "del").Any())
      {
        return true;
      }
    }

    // 元素是行元素，且包含刪除元素
    if (element.Name == WNNamespace + "tr")
    {
      var trPr = element.Element(WNNamespace + "trPr");
      if (trPr != null && trPr.Descendants(WNNamespace + "del").Any())
      {
        return true;
      }
    }

    // 元素是範圍結尾元素，且包含刪除元素
    if (element.Name == WNNamespace + "perRangeEnd")
    {
      var endPr = element.Element(WNNamespace + "perRangeEndPr");
      if (endPr != null && endPr.Descendants(WNNamespace + "del").Any())
      {
        return true;
      }
    }

    // 元素是cell元素，且包含刪除元素
    if (element.Name == WNNamespace + "tc")
    {
      var tcPr = element.Element(WNNamespace + "tcPr");
      if (tcPr != null && tcPr.Descendants(WNNamespace + "del").Any())
      {
        return true;
      }
    }

    // 檢查父元素是否為行元素且被標記為刪除
    var parent = element.Parent;
    // Only the direct parent row is checked here; a row further up counts only through the
    // attribute or w:del ancestor checks above.
    if (parent != null && parent.Name == WNNamespace + "tr")
    {
      var parentTrPr = parent.Element(WNNamespace + "trPr");
      if (parentTrPr != null && parentTrPr.Descendants(WNNamespace + "del").Any())
      {
        return true;
      }
    }

    // 檢查祖先中的範圍結尾元素是否被標記為刪除
    var rangeEndAncestor = element.Ancestors(WNNamespace + "perRangeEnd").FirstOrDefault();
    if (rangeEndAncestor != null)
    {
      // Only the nearest perRangeEnd ancestor is consulted.
      var endPr = rangeEndAncestor.Element(WNNamespace + "perRangeEndPr");
      if (endPr != null && endPr.Descendants(WNNamespace + "del").Any())
      {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// 檢查刪除文本元素的有效性
  /// </summary>
  private static bool IsValidDeleteTextElement(XElement element)
  {
    // Any w:t with non-whitespace content makes the element invalid, so it must carry no visible
    // text.
    if (element.Descendants(WNNamespace + "t").Any(e => !string.IsNullOrWhiteSpace(e.Value)))
    {
      return false;
    }

    if (element.Descendants(WNNamespace + "Job").Any() || element.Descendants(WNNamespace + "TableCaptionFigureNumber").Any())
    {
      return false;
    }

    // 明確检查 Bookmark 元素
    var bookmarkElements = element.Descendants(WNNamespace + "Bookmark").ToList();
    // Needs at least one Bookmark, and every Bookmark must be named "jobInclude". A Bookmark with
    // no name attribute casts to null and fails; for example, one "jobInclude" plus one other name
    // gives false.
    bool hasValidBookmarks = bookmarkElements.Any() && bookmarkElements.All(e => (string?)e.Attribute(WNNamespace + "name") == "jobInclude");

    return hasValidBookmarks;
  }

  /// <summary>
  /// Paragraphs come out in production order: nested cell paragraphs first, then an empty
  /// placeholder for each row, then this element's own paragraph, unless the element is a row or is
  /// already in processedElements. The set is shared across the recursion and is mutated.
  /// </summary>
  internal static List<OOXmlParagraph> ProcessElement(XElement element, HashSet<XElement> processedElements)
  {
    // The offset counts characters of both kept and deleted text, so deletion ranges are positions
    // in that combined stream, not in Text. Example: w:t "Hello ", w:delText "old", w:t "world"
    // give Text "Hello world" and deletion [6,9) "old", and the offset ends at 14.
    int currentOffset = 0;
    List<OOXmlDeletedText> deletedTexts = new List<OOXmlDeletedText>();
    List<OOXmlParagraph> paragraphs = new List<OOXmlParagraph>();
    var textBuilder = new StringBuilder();
    int? paraId = null;
    var paraIdAttribute = element.Attribute(W16EXNamespace + "paraId")?.Value;
    if (!string.IsNullOrEmpty(paraIdAttribute))
    {
      try
      {
        // Parsed as hex: "1A2B3C4D" gives 439041101. Strings that are not hex or are too long
        // throw, and paraId is left null.
        paraId = Convert.ToInt32(paraIdAttribute, 16);
      }
      catch (Exception)
      {
        paraId = null;
      }
    }
    // 遍歷所有子元素和文本節點
    foreach (var node in element.DescendantNodesAndSelf())
    {
      // 跳過儲存格內部的所有元素
      if (node.Ancestors(WPNamespace + "tc").Any()
        || node.Ancestors(WNNamespace + "Job").Any())
      {
        // Nodes under a wp:tc (WPNamespace, not the w:tc handled below) or under a w:Job are
        // dropped and do not move the offset.
        continue;
      }

      // 檢查是否為元素
      if (node is XElement element1)
      {
        // 如果是行元素且已處理過，先處理其子元素（如單元格）
        if (element1.Name == WNNamespace + "tr")
        {
          // A row is handled when its element node is reached. Each w:tc under it that is not yet
          // in the set is processed recursively first, so its paragraphs come before the row's
          // placeholder.
          foreach (var childNode in element1.DescendantNodes())
          {
            if (childNode is XElement childElement && childElement.Name == WNNamespace + "tc"
              && !processedElements.Contains(childElement))
            {
              // 先處理這個單元格
              List<OOXmlParagraph> cellParagraphs = ProcessElement(childElement, processedElements);
              paragraphs.AddRange(cellParagraphs);
              // 標記為已處理
              processedElements.Add(childElement);
            }
          }

          // 現在處理行元素本身
          paragraphs.Add(new OOXmlParagraph
          {
            DeletedTexts = new List<OOXmlDeletedText>(),
            ParaID = paraId,
            Text = string.Empty,
          });
          // The placeholder carries the outer element's paraId, not the row's. Marking the row
          // makes the final check skip a second paragraph when the row itself is the element being
          // processed.
          processedElements.Add(element1);
        }
        // 檢查是否為已處理過的單元格元素，如果是則跳過
        else if (element1.Name == WNNamespace + "tc" && processedElements.Contains(element1))
        {
          // Only the cell's element node is skipped; the traversal is flat, so the cell's text
          // nodes are still visited in later iterations.
          continue;
        }
      }

      // 處理範圍起始元素內的節點
      if (node.Ancestors(WNNamespace + "perRangeStart").Any())
      {
        // Uses the nearest perRangeStart ancestor. After this block the node still goes on to the
        // row check below.
        var perRangeStartElement = node.Ancestors(WNNamespace + "perRangeStart").FirstOrDefault();
        if (perRangeStartElement != null && IsInDeletedRow(perRangeStartElement))
        {
          // Inside a deleted range start, a w:t's whole value is recorded at the element. Bare
          // text nodes whose parent is w:t or w:delText are skipped, so the same characters are
          // not counted twice.
          if (node is XElement textElement && textElement.Name == WNNamespace + "t")
          {
            if (!string.IsNullOrEmpty(textElement.Value))
            {
              // A range with the same start and end as one already recorded is not added again,
              // but the offset still advances.
              if (!deletedTexts.Any(dt =>
                  dt.Range.Start == currentOffset && dt.Range.End == currentOffset + textElement.Value.Length))
              {
                deletedTexts.Add(new OOXmlDeletedText
                {
                  Range = new OffsetRange(currentOffset, currentOffset + textElement.Value.Length),
                  Text = textElement.Value
                });
              }
              currentOffset += textElement.Value.Length;
            }
          }
          else if (node is XText textNode && !string.IsNullOrEmpty(textNode.Value))
          {
            var parent = textNode.Parent;
            if (parent?.Name != WNNamespace + "delText"
              && parent?.Name != WNNamespace + "t")
            {
              if (!deletedTexts.Any(dt =>
                  dt.Range.Start == currentOffset && dt.Range.End == currentOffset + textNode.Value.Length))
              {
                deletedTexts.Add(new OOXmlDeletedText
                {
                  Range = new OffsetRange(currentOffset, currentOffset + textNode.Value.Length),
                  Text = textNode.Value
                });
              }
              currentOffset += textNode.Value.Length;
            }
          }
        }
        else if (node is XText textNode && !string.IsNullOrEmpty(textNode.Value))
        {
          // When the range start is not deleted, loose text is kept and appended to the paragraph
          // text.
          var parent = textNode.Parent;
          if (parent?.Name != WNNamespace + "t"
                && parent?.Name != WNNamespace + "delText")
          {
            textBuilder.Append(textNode.Value);
            currentOffset += textNode.Value.Length;
          }
        }
      }

      // 獲取這個節點的父行
      var trElement = node.Ancestors(WNNamespace + "tr").FirstOrDefault();

      // Text under the nearest deleted row becomes deletions. Text inside w:t and w:delText is
      // excluded here because those are handled on their own element nodes.
      if (trElement != null && IsInDeletedRow(trElement))
      {
        if (node is XText textNode && !string.IsNullOrEmpty(textNode.Value))
        {
          var parent = textNode.Parent;
          if (parent?.Name != WNNamespace + "t"
            && parent?.Name != WNNamespace + "delText")
          {
            int startOffset = currentOffset;
            int endOffset = currentOffset + textNode.Value.Length;

            if (!deletedTexts.Any(dt => dt.Range.Start == startOffset && dt.Range.End == endOffset))
            {
              deletedTexts.Add(new OOXmlDeletedText
              {
                Range = new OffsetRange(startOffset, endOffset),
                Text = textNode.Value
              });
            }

            currentOffset = endOffset;
          }
        }
      }
      else
      {
        // 獲取範圍結尾元素
        var perRangeEndElement = node.Ancestors(WNNamespace + "perRangeEnd").FirstOrDefault();

        // Text under a deleted perRangeEnd ancestor gets the same treatment. The element and text
        // handling below runs only when neither the row nor the range end is deleted.
        if (perRangeEndElement != null && IsInDeletedRow(perRangeEndElement))
        {
          if (node is XText textNode && !string.IsNullOrEmpty(textNode.Value))
          {
            var parent = textNode.Parent;
            if (parent?.Name != WNNamespace + "t"
              && parent?.Name != WNNamespace + "delText")
            {
              int startOffset = currentOffset;
              int endOffset = currentOffset + textNode.Value.Length;

              if (!deletedTexts.Any(dt => dt.Range.Start == startOffset && dt.Range.End == endOffset))
              {
                deletedTexts.Add(new OOXmlDeletedText
                {
                  Range = new OffsetRange(startOffset, endOffset),
                  Text = textNode.Value
                });
              }

              currentOffset = endOffset;
            }
          }
        }
        // 判斷是否為元素節點或文本節點
        else if (node is XElement element2)
        {
          // 處理已刪除的文本元素 (w:delText)
          if (element2.Name == WNNamespace + "delText")
          {
            // An empty delText is skipped without moving the offset.
            if (string.IsNullOrEmpty(element2.Value))
            {
              continue;
            }

            // A w:delText always becomes a deletion range, whether or not any row is deleted.
            int startOffset = currentOffset;
            int endOffset = currentOffset + element2.Value.Length;

            if (!deletedTexts.Any(dt => dt.Range.Start == startOffset && dt.Range.End == endOffset))
            {
              deletedTexts.Add(new OOXmlDeletedText
              {
                Range = new OffsetRange(startOffset, endOffset),
                Text = element2.Value
              });
            }

            currentOffset = endOffset;
          }
          // 處理普通文本元素 (w:t)
          else if (element2.Name == WNNamespace + "t")
          {
            // A w:t counts as deleted if it or its parent passes IsInDeletedRow; its value then
            // becomes a deletion range instead of being appended. Either way the offset advances
            // by its length, keeping later ranges aligned.
            if (IsInDeletedRow(element2) || (element2.Parent != null && IsInDeletedRow(element2.Parent)))
            {
              if (!string.IsNullOrEmpty(element2.Value))
              {
                int startOffset = currentOffset;
                int endOffset = currentOffset + element2.Value.Length;

                if (!deletedTexts.Any(dt => dt.Range.Start == startOffset && dt.Range.End == endOffset))
                {
                  deletedTexts.Add(new OOXmlDeletedText
                  {
                    Range = new OffsetRange(startOffset, endOffset),
                    Text = element2.Value
                  });
                }
              }
            }
            else
            {
              if (!string.IsNullOrEmpty(element2.Value))
              {
                textBuilder.Append(element2.Value);
              }
            }
            if (string.IsNullOrEmpty(element2.Value))
            {
              continue;
            }

            currentOffset += element2.Value.Length;
          }
        }
        else if (node is XText textNode && !string.IsNullOrEmpty(textNode.Value))
        {
          // This handles text not wrapped in w:t or w:delText; it is treated as deleted when its
          // parent passes IsInDeletedRow.
          var parent = textNode.Parent;
          // 處理刪除或一般文本
          if (parent?.Name != WNNamespace + "delText" && parent?.Name != WNNamespace + "t")
          {
            // 判斷是否在刪除行內
            if (parent != null && IsInDeletedRow(parent))
            {
              int startOffset = currentOffset;
              int endOffset = currentOffset + textNode.Value.Length;

              // 添加已刪除文本範圍
              if (!deletedTexts.Any(dt => dt.Range.Start == startOffset && dt.Range.End == endOffset))
              {
                deletedTexts.Add(new OOXmlDeletedText
                {
                  Range = new OffsetRange(startOffset, endOffset),
                  Text = textNode.Value
                });
              }
            }
            else
            {
              textBuilder.Append(textNode.Value);
            }
            currentOffset += textNode.Value.Length;
          }
        }
      }
    }
    // 檢查這個元素是否已被標記為已處理
    if (processedElements.Contains(element))
    {
      // An element already marked, such as a row marked by the tr branch on its own first node,
      // contributes only the nested paragraphs.
      return paragraphs;
    }

    if (element.Name == WNNamespace + "tr")
    {
      return paragraphs;
    }

    // Merging after the traversal joins deletions split across consecutive runs into single
    // ranges.
    deletedTexts = MergeAdjacentDeletions(deletedTexts);

    paragraphs.Add(new OOXmlParagraph
    {
      DeletedTexts = deletedTexts,
      ParaID = paraId,
      Text = textBuilder.ToString()
    });
    // 標記為已處理
    processedElements.Add(element);

    // The element is now marked, so a later call with the same set adds no second paragraph for
    // it.
    return paragraphs;
  }
}
