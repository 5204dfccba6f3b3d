/*
 * Declares a cancellable license-key activation step; callers must handle a null result.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Authentication.LicenseKey;

public interface IActivationService
{
    /// <summary>
    /// 有効化を行う。
    /// </summary>
    /// <returns>有効化に成功時はLicenseKeyInfo、失敗時はnull</returns>
    Task<LicenseKeyInfo?> ActivationAsync(CancellationToken cancellationToken);
}
