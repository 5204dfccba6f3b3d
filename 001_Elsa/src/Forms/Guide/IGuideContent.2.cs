/*
 * Guide content contract: a base height in pixels, plus an event raised when the primary action
 * button is used.
 */
using System;

namespace Elsa.Forms.Guide;

public interface IGuideContent
{
    /// <summary>ガイドのアイコンガター端が指す基準高さ（px単位）。</summary>
    double BaseHeightPx { get; }

    /// <summary>
    /// ガイド内のプライマリアクションボタンがクリック（または位置確認）されたことを通知する。
    /// </summary>
    event EventHandler? PrimaryActionRequested;
}
