/*
 * View model for a definition popover's heading and optional button. It turns a nullable heading
 * and a nullable button config into visibility flags and display strings for binding. It builds
 * the button command lazily. Running the command opens a tracing activity, sends an info-level
 * message tagged with the widget ID and label, and then invokes the config's click callback.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Elsa.Mvvm;
using Elsa.OpenTelemetry;
using Elsa.Popover;
using Sentry;

namespace Elsa.Plugins.LintPlugin;

public class DefinitionPopoverContentViewModel
{
    private readonly string? _heading; // 定義ポップオーバーのタイトル
    private readonly IInstrumentation _instrumentation;
    private readonly PopoverButtonConfig? _openDefinitionButtonConfig; // 定義ポップオーバーのボタン
    private readonly string _title; // 定義ポップオーバーのヘッド部に出てくるもの
    /// <summary>
    /// Set on the first read of CheckDefinitionButtonCommand, and only when a button config exists;
    /// otherwise it stays null.
    /// </summary>
    private ICommand? _checkDefinitionButtonCommand;


    /// <summary>
    /// Viewmodelのコンストラクタ
    /// </summary>
    public DefinitionPopoverContentViewModel(
        string title,
        string? heading,
        PopoverButtonConfig? openDefinitionButtonConfig)
    {
        _title = title;
        _heading = heading;
        _openDefinitionButtonConfig = openDefinitionButtonConfig;
        // Instrumentation comes from the shared singleton rather than the constructor arguments.
        _instrumentation = OpenTelemetry.Instrumentation.Instance;
    }

    // ボタンの表示を制御する　nullの場合は非表示
    public Visibility CheckDefinitionButtonVisibility =>
        _openDefinitionButtonConfig == null ? Visibility.Collapsed : Visibility.Visible;

    // ボタンのテキストを設定する
    public string CheckDefinitionLabelText => _openDefinitionButtonConfig?.LabelText ?? string.Empty;
    // 見出しの表示を制御する　nullの場合は非表示
    public Visibility HeadingVisibility => _heading == null ? Visibility.Collapsed : Visibility.Visible;

    // 見出しを設定する  nullの場合は空文字を設定
    public string Heading => _heading ?? string.Empty;

    // ボタン押下時のコマンド
    public ICommand? CheckDefinitionButtonCommand
    {
        get
        {
            // With no button config the getter keeps returning null, so the button has no command;
            // the same null also collapses the button through CheckDefinitionButtonVisibility.
            if (_checkDefinitionButtonCommand == null && _openDefinitionButtonConfig != null)
            {
                _checkDefinitionButtonCommand =
                    new RelayCommand(CheckDefinitionButtonCommandExecute);
            }

            return _checkDefinitionButtonCommand;
        }
    }

    // コマンドの実行
    private void CheckDefinitionButtonCommandExecute(object obj)
    {
        // The using declaration disposes the activity at method end, so the span also covers the
        // message capture and the click callback; when no activity is returned, the ?. calls skip
        // tagging.
        using var activity = _instrumentation.StartActivity("check_span");

        // The null-forgiving operator relies on the command being created only when the config is
        // non-null.
        activity?.SetTag("widgetID", _openDefinitionButtonConfig!.WidgetId);
        activity?.SetTag("labelText", CheckDefinitionLabelText);

        _instrumentation.CaptureMessage("QuickCheckEvent",
            SentryLevel.Info, // Log level
            new Dictionary<string, object>
            {
                { "widgetID", _openDefinitionButtonConfig!.WidgetId },
                { "labelText", CheckDefinitionLabelText }
            }
        );

        // The click callback runs last, after the span tags and the message are recorded.
        _openDefinitionButtonConfig.OnClick.Invoke();
    }
}
