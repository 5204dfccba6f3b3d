using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WordHost
{
    /// <summary>
    /// The lines the add-in writes to its log files during the run. ElsaLogger writes only to its daily
    /// file (and an optional telemetry sink), so the host reads what was appended to the files.
    /// </summary>
    internal sealed class LogTail
    {
        private readonly string _directory;
        private readonly string _pattern;
        private readonly Dictionary<string, long> _lengths = new Dictionary<string, long>();

        /// <summary>Notes how long each log file is now; <see cref="Print"/> prints what comes after.</summary>
        public LogTail(string directory, string prefix)
        {
            _directory = directory;
            _pattern = prefix + "*.log";
            foreach (var file in Files()) _lengths[file] = new FileInfo(file).Length;
        }

        public void Print(TextWriter output)
        {
            foreach (var file in Files())
            {
                _lengths.TryGetValue(file, out var start);
                using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                if (stream.Length <= start) continue;
                stream.Seek(start, SeekOrigin.Begin);
                output.WriteLine($"--- the add-in's log ({file}) ---");
                using var reader = new StreamReader(stream, Encoding.UTF8);
                string? line;
                while ((line = reader.ReadLine()) != null) output.WriteLine(line);
            }
        }

        private IEnumerable<string> Files() =>
            Directory.Exists(_directory) ? Directory.GetFiles(_directory, _pattern) : new string[0];
    }
}
