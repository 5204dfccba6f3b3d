/*
 * Pairs a span of paragraph text without insertions applied with the point where that span starts
 * once insertions are applied; the end in applied coordinates is derived by keeping the span's
 * length.
 */
using System;

namespace Elsa.Models;

/// <summary>
/// DeletedTextMappingで利用する、
/// 挿入テキストを適用した場合と、元のテキストの位置の対応表
/// </summary>
public class RevisionAppliedRange : IEquatable<RevisionAppliedRange>
{ 
    /// <summary>
    /// 挿入テキストが適用されていない場合の開始点
    /// </summary>
    public int OriginalStart;
    /// <summary>
    /// 挿入テキストが適用されていない場合の終点
    /// </summary>
    public int OriginalEnd;
    /// <summary>
    /// 挿入テキストが適用されている場合の開始点
    /// </summary>
    public int RevisionAppliedStart;
    /// <summary>
    /// 挿入テキストが適用されている場合の終点
    /// </summary>
    public int RevisionAppliedEnd => this.RevisionAppliedStart + (this.OriginalEnd - this.OriginalStart);
    /// <summary>
    /// Example: original 10..15 with applied start 20 gives a RevisionAppliedEnd of 25.
    /// </summary>
    public RevisionAppliedRange(int originalStart, int originalEnd, int revisionAppliedStart) =>
        (this.OriginalStart, this.OriginalEnd, this.RevisionAppliedStart) = (originalStart, originalEnd, revisionAppliedStart);

    public bool Equals(RevisionAppliedRange? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        // RevisionAppliedEnd is not compared because it follows from the three fields compared
        // here.
        return this.OriginalStart == other.OriginalStart && this.OriginalEnd == other.OriginalEnd && this.RevisionAppliedStart == other.RevisionAppliedStart;
    }
}
