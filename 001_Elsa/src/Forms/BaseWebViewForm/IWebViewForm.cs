/*
 * A disposable form shown against a Word window handle.
 */
using System;

namespace Elsa.Forms.BaseWebViewForm;

public interface IWebViewForm : IDisposable
{
    void Show(int wordWindowHwnd);
    void Activate();
    void Close();
    bool IsDisposed { get; }
}
