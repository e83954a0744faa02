// Stand-in for the BaseService module's document-number sequences (GALREVAN.BaseService.Business.Sequence); counters in a file beside the program; not the maker's code.
using System.Text.Json;
using GALREVAN.BaseService.Business.Sequence.Models;

namespace GALREVAN.BaseService.Business.Sequence.Models
{
    /// <summary>A number issued by a sequence.</summary>
    public class SequenceResult
    {
        /// <summary>The sequence's code.</summary>
        public string Code { get; set; }

        /// <summary>The number, as text.</summary>
        public string Value { get; set; }
    }
}

namespace GALREVAN.BaseService.Business.Sequence
{
    public interface ISequenceService
    {
        /// <summary>The next number of sequence <paramref name="code"/> of the application (every caller uses it as a new document number).</summary>
        Task<SequenceResult> GetNextSequenceByCode(Guid applicationId, string code, bool increase = true);
    }

    /// <summary>
    /// Counters per (application, code) kept in sequences.json beside the program (AppContext.BaseDirectory), read and
    /// written under a lock, so they outlive the process. The number is the code followed by the counter padded to 5 digits
    /// (a real sequence: Prefix + NumberNext.PadLeft(Padding ?? 5, '0') + Suffix; the stand-in has no prefixes configured).
    /// </summary>
    public class SequenceService : ISequenceService
    {
        private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "sequences.json");
        private static readonly object FileLock = new();

        public Task<SequenceResult> GetNextSequenceByCode(Guid applicationId, string code, bool increase = true)
        {
            long next;
            lock (FileLock)
            {
                var counters = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, long>>(File.ReadAllText(FilePath)) : new();
                var key = $"{applicationId}/{code}";
                counters[key] = next = counters.GetValueOrDefault(key) + 1;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(counters));
            }

            return Task.FromResult(new SequenceResult
            {
                Code = code,
                Value = code + next.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(5, '0')
            });
        }
    }
}
