using Elsa.Services.OOXmlParserService;

namespace Elsa.Services.DocumentMetricsService;

/// <summary>
/// The document may be null, so callers can pass a parse result along without checking it first.
/// </summary>
public interface IDocumentMetricsService
{
    /// <summary>
    /// ドキュメントのメトリクスをキャプチャしてキャッシュに保存
    /// </summary>
    /// <param name="document">パース済みドキュメント</param>
    /// <param name="eventType">イベントタイプ（Open, Save, Close等）</param>
    void CaptureDocumentMetrics(OOXmlDocument? document, string eventType);

    /// <summary>
    /// メトリクスキャッシュをクリア
    /// </summary>
    void ClearMetricsCache();
}
