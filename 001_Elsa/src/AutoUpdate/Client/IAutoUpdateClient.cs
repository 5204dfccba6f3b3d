/*
 * Fetches update info for a category, given a token and an optional version; the result may be
 * null.
 */
using Elsa.Lib;
using Google.Protobuf.WellKnownTypes;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Elsa.AutoUpdate.Client;

public interface IAutoUpdateClient
{
    Task<UpdateInfo?> FetchUpdate(string token, UpdateCategory category, string? version);
}
