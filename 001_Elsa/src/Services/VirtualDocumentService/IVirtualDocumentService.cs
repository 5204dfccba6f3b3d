using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using R3;
using Elsa.OpenTelemetry;
using Elsa.Models;
using System.Threading;
namespace Elsa.Services.VirtualDocumentService;

/// <summary>
/// NoData is 0, so it is the default value of this status.
/// </summary>
public enum VirtualDocumentStatus
{
    /// <summary>
    /// データが無い
    /// </summary>
    NoData,

    /// <summary>
    /// データが無効
    /// </summary>
    Invalid,

    /// <summary>
    /// データが有効
    /// </summary>
    Valid
}

/// <summary>
/// 仮想ドキュメントサービスインターフェイス
/// </summary>
public interface IVirtualDocumentService : IDisposable
{
    /// <summary>
    /// This list is nullable, so callers must check for null before indexing into it.
    /// </summary>
    IReadOnlyList<VirtualParagraph>? VirtualParagraphs { get; }

    /// <summary>
    /// バージョン
    /// </summary>
    int Version { get; }

    /// <summary>
    /// 仮想段落の準備状態
    /// </summary>
    BehaviorSubject<WithActivityValue<VirtualDocumentStatus>> VirtualParagraphsStatus { get; }

    /// <summary>
    /// ドキュメントの改訂が発生した
    /// </summary>
    Subject<WithActivityValue<bool>> RevisionChanged { get; }

    /// <summary>
    /// 文書全体を示す文字列
    /// </summary>
    string WholeText { get; }

    /// <summary>
    /// Both update methods report their outcome through a bool and can be cancelled through the
    /// token.
    /// </summary>
    Task<bool> UpdateDeleteRevisionRanges(CancellationToken cancellationToken);
    Task<bool> UpdateChangedVirtualParagraphs(CancellationToken cancellationToken);

    /// <summary>
    /// Returns null for an offset that maps to no paragraph, as does
    /// GetVirtualParagraphIndexFromOffset, so callers must handle both null results.
    /// </summary>
    VirtualParagraph? GetVirtualParagraphFromOffset(int offset);

    /// <summary>
    /// 文章のオフセットから VirtualParagraph のインデックスを取得する
    /// </summary>
    int? GetVirtualParagraphIndexFromOffset(int offset);
}
