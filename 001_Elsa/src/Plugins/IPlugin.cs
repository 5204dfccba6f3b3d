/*
 * Declares the disposable plugin contract. It includes a cancellable periodic update step and a
 * selection-change handler that is told whether the mouse moved. It also returns decoration ranges
 * for the visible offset range. IsSlowPlugin lets callers treat slow plugins apart.
 */
using Elsa.Models;
using Elsa.Overlay;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Plugins;

/// <summary>
/// プラグイン（Pluginフォルダ以下）のインターフェース
/// </summary>

public interface IPlugin : IDisposable
{
    bool IsSlowPlugin { get; }
    /// <summary>
    /// 定期実行される処理
    /// </summary>
    Task OnUpdate(CancellationToken token);

    /// <summary>
    /// カーソル位置が変更されたときの処理
    /// </summary>
    void OnSelectionChanged(SelectionSnapshot selection, bool mouseMove);

    /// <summary>
    /// 範囲選択した際のデコレーション処理
    /// </summary>
    List<DecorationRange> GetDecorationRanges(OffsetRange visibleOffsetRange);
}
