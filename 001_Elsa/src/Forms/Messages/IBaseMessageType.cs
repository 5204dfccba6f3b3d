/*
 * Gives each message a readable and writable Type string.
 */
namespace Elsa.Forms.Messages;

public interface IBaseMessageType
{
    string Type { get; set; }
}
