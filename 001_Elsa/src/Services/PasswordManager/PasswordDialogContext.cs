/*
 * Immutable description of one detected native password dialog: its window and input handles, the
 * document path, which password kind it asks for, and whether a stored password may be filled into
 * it automatically.
 */
using System;
using Elsa.Authentication.Storage;

namespace Elsa.Services.PasswordManager;

public sealed class PasswordDialogContext
{
    public PasswordDialogContext(IntPtr dialogHwnd, IntPtr inputHwnd, string filePath, DocumentPasswordKind passwordKind, bool canAutoFill = true)
    {
        this.DialogHwnd = dialogHwnd;
        this.InputHwnd = inputHwnd;
        this.FilePath = filePath;
        this.PasswordKind = passwordKind;
        this.CanAutoFill = canAutoFill;
    }

    public IntPtr DialogHwnd { get; }

    public IntPtr InputHwnd { get; }

    public string FilePath { get; }

    public DocumentPasswordKind PasswordKind { get; }

    public bool CanAutoFill { get; }
}
