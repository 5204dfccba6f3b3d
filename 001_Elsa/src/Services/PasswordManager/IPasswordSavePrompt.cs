using Elsa.Authentication.Storage;

namespace Elsa.Services.PasswordManager;

/// <summary>
/// 認証成功後に observed password を保存する前の、利用者への確認を担う口。
/// </summary>
public interface IPasswordSavePrompt
{
    /// <summary>
    /// 指定文書のパスワードを保存して良いか解決する。
    /// 保存可能ならパスワードを返す。
    /// </summary>
    bool TryGetPasswordToSave(string filePath, DocumentPasswordKind kind, string observedPassword, out string passwordToSave);
}
