using System;
using System.Net.Http;
using System.Threading.Tasks;
using Elsa.Common.Models.ArticleCheck;
using Elsa.Common.Models.Youjiyougo;
using Elsa.Logger;
using Elsa.Services.ElsaCheckAssistService;
using Elsa.Services.HttpClientHolderService;
using Elsa.Services.RegularExpressionsService;
using Elsa.Services.YoujiyougoService;
using Elsa.Services.YoujiyougoServiceStorage;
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
