// Stand-in for the GALREVAN framework's Hangfire filter (GALREVAN.Framework.Hangfire.DisableMultipleQueuedItemsFilter); not the maker's code.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using global::Hangfire.Client;
using global::Hangfire.Common;
using global::Hangfire.Server;
using global::Hangfire.Storage;

namespace GALREVAN.Framework.Hangfire
{
    /// <summary>
    /// Skips creating a job while an identical one (same type, method and arguments) is queued or running: a fingerprint
    /// is stored in Hangfire's storage when the job is created and removed when it has been performed (or after an hour).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false)]
    public class DisableMultipleQueuedItemsFilter : JobFilterAttribute, IClientFilter, IServerFilter
    {
        private static readonly TimeSpan LockTimeout = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan FingerprintTimeout = TimeSpan.FromHours(1);

        public void OnCreating(CreatingContext filterContext)
        {
            if (!TryAddFingerprint(filterContext.Connection, filterContext.Job))
            {
                filterContext.Canceled = true;
            }
        }

        public void OnCreated(CreatedContext filterContext)
        {
        }

        public void OnPerforming(PerformingContext filterContext)
        {
        }

        public void OnPerformed(PerformedContext filterContext)
        {
            RemoveFingerprint(filterContext.Connection, filterContext.BackgroundJob.Job);
        }

        private static bool TryAddFingerprint(IStorageConnection connection, Job job)
        {
            var key = FingerprintKey(job);
            using (connection.AcquireDistributedLock(key + ":lock", LockTimeout))
            {
                var entries = connection.GetAllEntriesFromHash(key);
                if (entries != null
                    && entries.TryGetValue("Timestamp", out var text)
                    && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var timestamp)
                    && DateTimeOffset.UtcNow <= timestamp.Add(FingerprintTimeout))
                {
                    return false;
                }

                connection.SetRangeInHash(key, new Dictionary<string, string>
                {
                    ["Timestamp"] = DateTimeOffset.UtcNow.ToString("o", CultureInfo.InvariantCulture)
                });
                return true;
            }
        }

        private static void RemoveFingerprint(IStorageConnection connection, Job job)
        {
            var key = FingerprintKey(job);
            using (connection.AcquireDistributedLock(key + ":lock", LockTimeout))
            using (var transaction = connection.CreateWriteTransaction())
            {
                transaction.RemoveHash(key);
                transaction.Commit();
            }
        }

        private static string FingerprintKey(Job job)
        {
            var data = InvocationData.SerializeJob(job);
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes($"{data.Type}|{data.Method}|{data.ParameterTypes}|{data.Arguments}"));
            return "fingerprint:" + Convert.ToHexString(hash);
        }
    }
}
