/*
 * Holds the current user in a BehaviorSubject that can be refreshed or reset. It also tracks a
 * selected organization by id, exposed as a stream and as a current value.
 */
using Elsa.Models;
using R3;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Mellatia;

public interface IMellatiaUserInfoService : IAsyncDisposable
{
    BehaviorSubject<MellatiaViewer?> CurrentUser { get; }
    Observable<MellatiaOrganization?> SelectedOrganization { get; }
    MellatiaOrganization? CurrentSelectedOrganization { get; }
    Task RefreshCurrentUserAsync(CancellationToken cancellationToken);
    void ResetCurrentUser();
    void SetSelectedOrganizationId(string? id);
}
