/*
 * IOOXmlService lets callers subscribe to updated XML strings through a disposable handle;
 * IXmlLoader fetches flat XML and, when it can, the saved document path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Services.OOXmlService;

public interface IOOXmlService : IDisposable
{
    IDisposable SubscribeXml(Action<string> onXmlUpdated);
}

public interface IXmlLoader
{
    Task<string> GetFlatXml(CancellationToken cancellationToken = default);

    /// <summary>
    /// 現在のドキュメントの保存先パスを返します。
    /// 取得できない場合は null を返します。
    /// </summary>
    Task<string?> TryGetSavedDocumentPathAsync(CancellationToken cancellationToken = default);
}
