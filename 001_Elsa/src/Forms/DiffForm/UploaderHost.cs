/*
 * Receives a file in chunks from page script and writes it to disk under a single save directory,
 * one stream per upload id held in a concurrent dictionary. Callers must run Begin, then any
 * number of WriteBytes calls, then End for the same id. End reads the finished file back into
 * memory, raises OnSaved with the id, path and bytes, and closes the stream. Chunks of several
 * numeric array types are narrowed to bytes before writing.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Logging;
using Microsoft.Extensions.Logging;

namespace Elsa.Forms.DiffForm
{
    /// <summary>
    /// Handles file upload streaming from HTML/JavaScript chunks
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class UploaderHost
    {
        private readonly string _saveDirectory;
        private readonly ConcurrentDictionary<string, FileStream> _activeUploads = new();

        public UploaderHost(string saveDirectory)
        {
            _saveDirectory = saveDirectory;
            // The directory is created up front, so Begin can open files in it without checking;
            // an existing directory is left as is.
            Directory.CreateDirectory(_saveDirectory);
        }

        /// <summary>
        /// Start a new upload
        /// </summary>
        public void Begin(string id, string fileName)
        {
            // Sanitize filename
            var safeName = string.Concat(fileName.Split(Path.GetInvalidFileNameChars()));
            var baseDirectory = Path.GetFullPath(_saveDirectory);
            if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                baseDirectory += Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(baseDirectory, id + "_" + safeName));
            // An id such as ..\..\x resolves outside the base and throws here, before any file is
            // created.
            if (!fullPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Upload path must stay within the save directory.", nameof(id));
            
            // FileMode.Create truncates an existing file of the same name, and FileShare.None
            // keeps other openers out until End disposes the stream.
            var stream = new FileStream(
                fullPath, 
                FileMode.Create, 
                FileAccess.ReadWrite, 
                FileShare.None, 
                bufferSize: 1024 * 1024, // 1MB buffer
                useAsync: true);
                
            // The indexer stores the stream under the id, and a second Begin with the same id
            // replaces the entry that WriteBytes and End use.
            _activeUploads[id] = stream;
        }

        /// <summary>
        /// Write a chunk of bytes to the upload
        /// </summary>
        /// <param name="id">Upload ID</param>
        /// <param name="chunk">Byte array or number array from JavaScript</param>
        /// <returns>Bytes written</returns>
        public int WriteBytes(string id, object chunk)
        {
            // An id that was never begun, or was already ended, writes nothing and reports 0
            // bytes.
            if (!_activeUploads.TryGetValue(id, out var fileStream))
                return 0;

            byte[] buffer = ConvertToBytes(chunk);
            fileStream.Write(buffer, 0, buffer.Length);
            return buffer.Length;
        }

        public event EventHandler<SavedEventArgs> OnSaved;

        public async Task<string> End(string id)
        {
            try
            {
                // Removing before reading means any WriteBytes for this id after this point
                // returns 0.
                if (_activeUploads.TryRemove(id, out var fileStream))
                {
                    try
                    {
                        // Writes leave the position at the end of the file, so it is rewound to
                        // read back the whole upload.
                        fileStream.Position = 0;
                        using (var memoryStream = new MemoryStream())
                        {
                            await fileStream.CopyToAsync(memoryStream).ConfigureAwait(false);
                            byte[] fileContent = memoryStream.ToArray();
                            OnSaved?.Invoke(this, new SavedEventArgs(id, fileStream.Name, fileContent));
                            return id;
                        }
                    }
                    finally
                    {
                        // Runs even if an OnSaved handler throws; the file itself stays on disk.
                        fileStream.Dispose();
                    }
                }
                // An unknown id returns this message type instead of the id, which tells the
                // caller the upload failed.
                return FailedUploadMessageType.Type;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Converts various numeric array types to byte array
        /// </summary>
        private static byte[] ConvertToBytes(object chunk)
        {
            // Specific array types are matched before the general Array case; each element is
            // narrowed to its low byte, e.g. an int 300 becomes 44, and a non-array chunk throws.
            return chunk switch
            {
                byte[] bytes => bytes,
                sbyte[] signed => Array.ConvertAll(signed, b => (byte)b),
                short[] shorts => Array.ConvertAll(shorts, s => (byte)s),
                int[] ints => Array.ConvertAll(ints, i => (byte)i),
                double[] doubles => ConvertFromDoubles(doubles),
                Array array => ConvertFromUnknown(array),
                _ => throw new ArgumentException("Unsupported chunk type")
            };
        }

        private static byte[] ConvertFromDoubles(double[] doubles)
        {
            var bytes = new byte[doubles.Length];
            for (int i = 0; i < doubles.Length; i++)
            {
                // The cast drops the fraction, e.g. 65.7 is written as 65.
                bytes[i] = (byte)doubles[i];
            }
            return bytes;
        }

        private static byte[] ConvertFromUnknown(Array array)
        {
            var bytes = new byte[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                // Unlike the casts above, Convert.ToByte throws for values outside 0 to 255
                // instead of wrapping.
                bytes[i] = Convert.ToByte(array.GetValue(i));
            }
            return bytes;
        }
    }
}
