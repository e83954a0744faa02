// Stand-in for the BaseService module's document-number sequences (GALREVAN.BaseService.Business.Sequence); counters in memory; not the maker's code.
using System.Collections.Concurrent;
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
    /// Counters per (application, code) held in memory for the life of the process (shared by all scopes; they restart at 1
    /// with the process).
    /// </summary>
    public class SequenceService : ISequenceService
    {
        private static readonly ConcurrentDictionary<(Guid ApplicationId, string Code), long> Counters = new();

        public Task<SequenceResult> GetNextSequenceByCode(Guid applicationId, string code, bool increase = true)
        {
            var key = (applicationId, code ?? string.Empty);
            var next = Counters.AddOrUpdate(key, 1, (_, current) => current + 1);

            return Task.FromResult(new SequenceResult
            {
                Code = code,
                Value = next.ToString(System.Globalization.CultureInfo.InvariantCulture)
            });
        }
    }
}
