/*
 * Runs an external process given a named-pipe name; the result may be null.
 */
using System.Diagnostics;
namespace Elsa.ExternalCommand;

public interface IExternalCommand
{
    Process? RunCommand(string namedPipeName);
}
