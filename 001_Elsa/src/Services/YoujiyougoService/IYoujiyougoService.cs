using System;
using System.Net.Http;
using System.Threading.Tasks;
using Elsa.Services.YoujiyougoService;
using Newtonsoft.Json;

namespace Elsa.Services.YoujiyougoService;

/// <summary>
/// 用字用語サービス
/// </summary>
public interface IYoujiyougoService : IDisposable
{
    /// <summary>
    /// 用字用語チェック
    /// </summary>
    Task<YoujiyougoCheckResponse?> YoujiyougoCheckAsync(YoujiyougoCheckArgs args, System.Threading.CancellationToken token);
}
