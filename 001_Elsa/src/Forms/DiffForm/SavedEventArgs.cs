/*
 * Carries an identifier, a name and a byte payload with an event, and the constructor throws
 * ArgumentNullException if any of the three is null.
 */
using System;

namespace Elsa.Forms.DiffForm
{
    public sealed class SavedEventArgs : EventArgs
    {
        public SavedEventArgs(string id, string name, byte[] data)
        {
            Id = id ?? throw new ArgumentNullException("id");
            Name = name ?? throw new ArgumentNullException("name");
            Data = data ?? throw new ArgumentNullException("data");
        }

        public string Id { get; }

        public string Name { get; }

        public byte[] Data { get; }
    }
}
