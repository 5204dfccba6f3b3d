namespace Elsa.Services.PasswordManager;

/// <summary>
/// パスワードダイアログの状態を検査・操作するサービス。
/// </summary>
public interface IPasswordDialogProbe
{
    /// <summary>
    /// 画面上に Word のパスワードダイアログが開いていれば最初の 1 件の文脈を返す。
    /// </summary>
    PasswordDialogContext? TryGetOpenDialog();

    /// <summary>
    /// 指定文脈のダイアログへパスワードを設定する。
    /// </summary>
    bool TrySetPassword(PasswordDialogContext context, string password);

    /// <summary>
    /// 指定文脈のダイアログで現在テキストボックスに入っている値を返す。
    /// </summary>
    string GetCurrentInput(PasswordDialogContext context);

    /// <summary>
    /// アクティブなドキュメントのフルパスを返す。未保存 / 取得不能なら null。
    /// </summary>
    string? TryGetActiveDocumentPath();

    /// <summary>
    /// 現在時点で「パスワードが間違っています」系の Word エラーダイアログが開いているか。
    /// </summary>
    bool IsPasswordErrorDialogOpen();

    /// <summary>
    /// 指定されたファイルパスのドキュメントが既に開いているか。
    /// </summary>
    bool IsDocumentOpen(string filePath);
}
