using System;
using Elsa.Models;
using R3;

namespace Elsa.Services.SelectionHistoryService;

/// <summary>
/// 本文への選択（テキスト選択およびカーソル移動）のナビゲーション履歴を保持するサービスのインターフェース。
/// </summary>
public interface ISelectionHistoryService
{
    /// <summary>
    /// 選択を履歴に記録する。
    /// </summary>
    /// <param name="selection">履歴に積む選択スナップショット。</param>
    void PushSelection(SelectionSnapshot selection);

    /// <summary>
    /// 現在の選択より過去の選択へ移動し、実際にその場所へ移動できたかどうかを返す。
    /// </summary>
    bool GoBack();

    /// <summary>
    /// 現在位置から次の選択へ移動し、実際にその場所へ移動できたかどうかを返す。
    /// </summary>
    bool GoForward();

    /// <summary>
    /// 過去の選択が存在するかどうかのフラグ。
    /// </summary>
    bool CanGoBack { get; }

    /// <summary>
    /// 次の選択が存在するかどうかのフラグ。
    /// </summary>
    bool CanGoForward { get; }

    /// <summary>
    /// 戻るナビゲーション可否の現在値を保持する <see cref="BehaviorSubject{T}"/>。
    /// </summary>
    BehaviorSubject<bool> CanGoBackSubject { get; }

    /// <summary>
    /// 進むナビゲーション可否の現在値を保持する <see cref="BehaviorSubject{T}"/>。
    /// </summary>
    BehaviorSubject<bool> CanGoForwardSubject { get; }

    /// <summary>
    /// ナビゲーション後に実行するアクション。
    /// </summary>
    Action? AfterNavigation { get; set; }
}
