/*
 * Supplies the command that opens the revision-author change form for the document the vertical
 * menu currently targets. When executed, the command queues its work on the host window's
 * dispatcher and runs it under the exception catcher. It then asks the target resolver for a
 * window and document service, or shows an information message and stops if none resolves. The
 * form is shown owned by the Word window when a nonzero handle is available, and unowned
 * otherwise.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Input;
using Elsa.Extensions;
using Elsa.Forms.RevisionAuthorChange;
using Elsa.Lib;
using Elsa.Mvvm;
using Elsa.Windows;
using Microsoft.Office.Interop.Word;

namespace Elsa.Forms.VerticalMenu.RevisionHistory;

public class RevisionHistoryMenuViewModel
{
  private readonly ExceptionCatcher _exceptionCatcher;
  private readonly NonActivatingWindow _hostWindow;
  private readonly IVerticalMenuTargetResolver _targetResolver;

  private ICommand? _changeRevisionAuthorCommand;

  public RevisionHistoryMenuViewModel(NonActivatingWindow hostWindow,
    IVerticalMenuTargetResolver targetResolver,
    ExceptionCatcher exceptionCatcher)
  {
    _hostWindow = hostWindow;
    _targetResolver = targetResolver;
    _exceptionCatcher = exceptionCatcher;
  }

  /// <summary>
  /// Built on first access and cached, so every binding receives the same command instance.
  /// </summary>
  public ICommand ChangeRevisionAuthorHandler =>
    _changeRevisionAuthorCommand ??= new RelayCommand(parameter =>
    {
      _hostWindow.Dispatcher.InvokeAsync(() =>
      {
        _exceptionCatcher.Run("修改修订作者", () =>
        {
          if (!_targetResolver.TryResolveDocumentTarget("RevisionHistory", out var window, out var documentOperationService))
          {
            MessageBox.Show("没有找到可处理的文档，请点击文档区域后重试。", "EElsaToolBox", MessageBoxButtons.OK,
              MessageBoxIcon.Information);
            return;
          }

          var document = documentOperationService.GetDocument();
          // A missing or zero handle leaves this at IntPtr.Zero, which selects the unowned Show
          // call below.
          var ownerHandle = IntPtr.Zero;
          var hwnd = window.TryGetHwnd();
          if (hwnd.HasValue && hwnd.Value != 0)
            ownerHandle = new IntPtr(hwnd.Value);

          var revisionAuthorChangeGUI = new RevisionAuthorChangeForm(document, _exceptionCatcher);
          if (ownerHandle != IntPtr.Zero)
            revisionAuthorChangeGUI.Show(new WordWindowHandle(ownerHandle));
          else
            revisionAuthorChangeGUI.Show();
        }, true, false);
      });
    }, null);
}
