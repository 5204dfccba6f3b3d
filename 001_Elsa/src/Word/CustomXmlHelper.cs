/*
 * Stores objects in a Word document's Custom XML parts. Each object is written as JSON, encoded to
 * UTF-8 and then Base64, inside a small XML wrapper that carries a category value and the
 * namespace given as ns. Writing replaces every part under that namespace; reading selects parts
 * by namespace, can keep only those with a matching category, and deserializes the Base64
 * attribute. Both readers restore Document.Saved afterwards, and every COM part obtained in a loop
 * is released in a finally block.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Core;

namespace Elsa.Word
{
  /// <summary>
  /// CustomXML 读写工具：上下文对象以 JSON + Base64 的形式存放在按命名空间区分的 CustomXML part 中。
  /// </summary>
  public static class CustomXmlHelper
  {
    /// <summary>
    /// The categoryId the team comments are stored under.
    /// </summary>
    public const string TagTeamComments = "TeamComments";

    /// <summary>
    /// The namespaces the saved Mellatia contexts are read from, the first one first.
    /// </summary>
    public static string LAWGUESAVEDCONTEXT_LIST => asu.cfx.cQ();

    public static string LAWGUESAVEDCONTEXT_LIST_COLUMN_LABELS => asu.cfx.cq();

    /// <summary>
    /// 写入上下文到指定命名空间的 CustomXML（先移除同命名空间的旧 part，再插入新 part）。
    /// </summary>
    public static void AddContextToCustomXml(Microsoft.Office.Interop.Word.Document doc, object ctx, string ns, string categoryId = "1")
    {
      // Declared outside the try so the finally block can release whichever COM collections were
      // obtained.
      Microsoft.Office.Core.CustomXMLParts parts = null;
      Microsoft.Office.Core.CustomXMLParts namespaceParts = null;
      try
      {
        parts = doc.CustomXMLParts;
        namespaceParts = parts.SelectByNamespace(ns);

        // 删除该命名空间下已有的 part（Word COM 集合从后往前删除更安全）
        for (int i = namespaceParts.Count; i >= 1; i--)
        {
          // Indexes are 1-based, and deleting from the end keeps the remaining indexes valid: with
          // 3 parts the loop deletes index 3, then 2, then 1.
          Microsoft.Office.Core.CustomXMLPart existingPart = namespaceParts[i];
          try
          {
            existingPart.Delete();
          }
          finally
          {
            Marshal.ReleaseComObject(existingPart);
          }
        }

        // Example: an object serializing to {"a":1} becomes the UTF-8 bytes of that text, then the
        // Base64 string eyJhIjoxfQ==.
        string jsonString = JsonConvert.SerializeObject(ctx);
        string base64JsonString = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonString));

        // categoryId and ns are escaped before being inserted into the XML text. The Base64
        // payload needs no escaping because its alphabet has no XML-special characters. A null
        // categoryId becomes an empty value.
        string xmlString = asu.cfx.cm() + XmlEscape(categoryId) +
                           asu.cfx.cN() + XmlEscape(ns) +
                           asu.cfx.cn() + base64JsonString + asu.cfx.cO();

        // Added only after every old part under ns has been deleted.
        parts.Add(xmlString);
      }
      finally
      {
        if (namespaceParts != null) { Marshal.ReleaseComObject(namespaceParts); }
        if (parts != null) { Marshal.ReleaseComObject(parts); }
      }
    }

    /// <summary>
    /// 从指定命名空间读取上下文，找不到返回 false。
    /// </summary>
    /// <param name="categoryId">可选的 categoryId 过滤（如 "1"）；null 表示不过滤。</param>
    public static bool TryReadContextFromCustomXml<T>(Microsoft.Office.Interop.Word.Document doc, string ns, out T result, string categoryId = null)
    {
      result = default(T);
      Microsoft.Office.Core.CustomXMLParts parts = null;
      // Null means Saved could not be read, and the flag is then left alone afterwards.
      bool? savedBeforeRead = null;
      try
      {
        // 读 CustomXML part 会触发一次 Document.Saved=false，事后还原以避免 Word 端误判为脏文件
        try { savedBeforeRead = doc.Saved; } catch { savedBeforeRead = null; }

        parts = doc.CustomXMLParts.SelectByNamespace(ns);
        // Parts are scanned in collection order and the first usable one wins. Parts that are
        // blank, have another category, or lack the Base64 attribute are skipped.
        for (int idx = 1; idx <= parts.Count; idx++)
        {
          Microsoft.Office.Core.CustomXMLPart part = parts[idx];
          try
          {
            string partXml = part.XML;
            if (string.IsNullOrWhiteSpace(partXml)) continue;

            var doc2 = XDocument.Parse(partXml);
            var rootEl = doc2.Root;
            if (rootEl == null) continue;

            // 指定了 categoryId 时过滤，跳过其它分类
            if (!string.IsNullOrEmpty(categoryId))
            {
              string partCat = (string)rootEl.Attribute(asu.cfx.co());
              // Ordinal match: category "1" does not match "01" or " 1".
              if (!string.Equals(partCat, categoryId, StringComparison.Ordinal)) continue;
            }

            // The child element name is qualified with ns, so an element in a different namespace
            // is not found and the part is skipped.
            XNamespace namespaceUri = ns;
            var element = rootEl.Element(namespaceUri + asu.cfx.cP());
            string base64Value = (string)element?.Attribute(asu.cfx.cp());
            if (string.IsNullOrEmpty(base64Value)) continue;

            string jsonStr = FromBase64(base64Value);
            // Returns true even when the JSON is the literal null, leaving result null for
            // reference types.
            result = JsonConvert.DeserializeObject<T>(jsonStr);
            return true;
          }
          finally
          {
            Marshal.ReleaseComObject(part);
          }
        }
        return false;
      }
      finally
      {
        try
        {
          // Saved is reset only if the document was clean before and reading made it dirty; a
          // document that was already dirty stays dirty.
          if (savedBeforeRead == true && !doc.Saved) { doc.Saved = true; }
        }
        catch { }
        if (parts != null) { Marshal.ReleaseComObject(parts); }
      }
    }

    /// <summary>
    /// 读取指定命名空间下**所有**匹配的 part，反序列化为 T 列表。
    /// </summary>
    public static List<T> ReadAllContextsFromCustomXml<T>(Microsoft.Office.Interop.Word.Document doc, string ns, string categoryId = null)
    {
      var results = new List<T>();
      Microsoft.Office.Core.CustomXMLParts parts = null;
      bool? savedBeforeRead = null;
      try
      {
        try { savedBeforeRead = doc.Saved; } catch { savedBeforeRead = null; }

        parts = doc.CustomXMLParts.SelectByNamespace(ns);
        for (int idx = 1; idx <= parts.Count; idx++)
        {
          Microsoft.Office.Core.CustomXMLPart part = parts[idx];
          try
          {
            string partXml = part.XML;
            if (string.IsNullOrWhiteSpace(partXml)) continue;

            var doc2 = XDocument.Parse(partXml);
            var rootEl = doc2.Root;
            if (rootEl == null) continue;

            if (!string.IsNullOrEmpty(categoryId))
            {
              string partCat = (string)rootEl.Attribute(asu.cfx.co());
              if (!string.Equals(partCat, categoryId, StringComparison.Ordinal)) continue;
            }

            XNamespace namespaceUri = ns;
            var element = rootEl.Element(namespaceUri + asu.cfx.cP());
            string base64Value = (string)element?.Attribute(asu.cfx.cp());
            if (string.IsNullOrEmpty(base64Value)) continue;

            string jsonStr = FromBase64(base64Value);
            T item = JsonConvert.DeserializeObject<T>(jsonStr);
            // Unlike TryReadContextFromCustomXml, a part whose JSON deserializes to null is
            // dropped instead of returned.
            if (item != null) results.Add(item);
          }
          finally
          {
            Marshal.ReleaseComObject(part);
          }
        }
      }
      finally
      {
        try
        {
          if (savedBeforeRead == true && !doc.Saved) { doc.Saved = true; }
        }
        catch { }
        if (parts != null) { Marshal.ReleaseComObject(parts); }
      }
      // An empty list, not null, is returned when nothing matches.
      return results;
    }

    private static string FromBase64(string base64)
    {
      // Invalid Base64 throws FormatException. Neither reader catches it, so one corrupt part ends
      // the whole read after the finally blocks run.
      return Encoding.UTF8.GetString(System.Convert.FromBase64String(base64));
    }

    /// <summary>XML 属性值转义：&amp; &lt; &gt; " '。</summary>
    private static string XmlEscape(string value)
    {
      // "&" must be replaced first. Otherwise later entities get escaped again: "<" would become
      // "&amp;lt;". Null yields an empty string.
      return value?
        .Replace("&", "&amp;")
        .Replace("<", "&lt;")
        .Replace(">", "&gt;")
        .Replace("\"", "&quot;")
        .Replace("'", "&apos;") ?? string.Empty;
    }
  }
}
