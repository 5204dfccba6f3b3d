/*
 * Serves a fixed in-memory viewer with two organizations through the same interface, without
 * network or settings access. SelectedOrganization and CurrentSelectedOrganization resolve to the
 * viewer's first organization because SetSelectedOrganizationId ignores its argument. Refresh and
 * dispose complete immediately.
 */
using Elsa.Models;
using R3;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Elsa.Mellatia
{
  public class MockMellatiaUserInfoService : IMellatiaUserInfoService, IAsyncDisposable
  {
    public MockMellatiaUserInfoService()
    {
      var viewer = new MellatiaViewer
      {
        Avatar = "/Images/logo.png",
        Id = "userId",
        Name = "Mike Ross",
        Organizations = new MellatiaOrganizations()
        {
          Items = [
            new ()
            {
              Id = "organization1Id",
              Name = "Organization A"
            },
            new ()
            {
              Id = "organization2Id",
              Name = "Organization B"
            }
            ]
        },
        PreferredUserId = "userId"
      };
      this.CurrentUser = new(viewer);
      // Maps each viewer to its first organization, so a reset to a null viewer yields a null
      // organization.
      this.SelectedOrganization = this.CurrentUser.Select(c => c?.Organizations?.Items.FirstOrDefault());
    }

    public ValueTask DisposeAsync()
    {
      return default;
    }

    public MellatiaOrganization? CurrentSelectedOrganization
    {
      get
      {
        // Read from the subject's current value on each access, so it becomes null after
        // ResetCurrentUser.
        return this.CurrentUser.Value?.Organizations?.Items.FirstOrDefault();
      }
    }

    public BehaviorSubject<MellatiaViewer?> CurrentUser { get; }

    public Observable<MellatiaOrganization?> SelectedOrganization { get; }

    public System.Threading.Tasks.Task RefreshCurrentUserAsync(System.Threading.CancellationToken cancellationToken)
    {
      return System.Threading.Tasks.Task.CompletedTask;
    }

    public void ResetCurrentUser()
    {
      this.CurrentUser.OnNext(null);
    }

    public void SetSelectedOrganizationId(string? id)
    {
      // Mock implementation: no-op
    }
  }
}
