/*
 * Declares numbering work on paragraphs as three asynchronous operations: find numbering strings,
 * resolve references to numbered paragraphs keyed by Ulid, and plan the renumbering of those
 * references.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Models;

namespace Elsa.Services.NumberingMatcherService;

public interface INumberingMatcherService
{
    /// <summary>段落から採番文字列を検出する。</summary>
    Task<IReadOnlyList<ParagraphMatchResult>?> FindNumberingsAsync(
        IReadOnlyList<ParagraphMatchRequest> paragraphs,
        Locale locale,
        CancellationToken cancellationToken = default);

    /// <summary>採番文字列内の条文・項・号への参照が指す段落を解決する。</summary>
    Task<IReadOnlyList<ReferenceResolveResult>?> ResolveNumberingReferencesAsync(
        IReadOnlyList<VirtualParagraph> paragraphs,
        IReadOnlyDictionary<Ulid, NumberedParagraph> numberedParagraphMap,
        IReadOnlyList<ReferenceResolveRequest> anchors,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// 参照の番号振り直し計画を返す。
    /// 文書保存・変更は行わない。
    /// </summary>
    Task<IReadOnlyList<ReferenceRenumberPlan>?> PlanReferenceRenumberingAsync(
        IReadOnlyList<VirtualParagraph> paragraphs,
        IReadOnlyDictionary<Ulid, NumberedParagraph> numberedParagraphMap,
        IReadOnlyList<ReferenceRenumberRequest> anchors,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Auto is declared first, so it is default(Locale) when no locale is set.
/// </summary>
public enum Locale
{
    Auto,
    Ja,
    En,
}
