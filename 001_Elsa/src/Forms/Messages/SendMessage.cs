/*
 * Delegate that takes one string message and returns nothing.
 */
namespace Elsa.Forms.Messages;

public delegate void SendMessage(string message);
