using Elsa.Services.DocumentOperationService;

namespace Elsa.Forms.Messages;

using System;

/// <summary>
/// メッセージディスパッチを行うインターフェース。
/// </summary>
public interface IMessageDispatcher
{
    /// <summary>
    /// 旧版ディスパッチ。
    /// </summary>
    bool Dispatch(BaseMessageType obj, string jsonString, Action<string> sendMessage, IDocumentOperationService documentOperationService);

    /// <summary>
    /// 結果 (<see cref="MessageDispatchResult"/>) を返すディスパッチ。
    /// </summary>
    MessageDispatchResult DispatchWithResult(BaseMessageType obj, string jsonString, Action<string> sendMessage, IDocumentOperationService documentOperationService);
}
