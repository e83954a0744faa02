// Stand-in for the GALREVAN framework's audit-field helpers (GALREVAN.Framework.Common CreateTracking/UpdateTracking); not the maker's code.
using System.Reflection;

namespace GALREVAN.Framework.Common
{
    public static class TrackingExtensions
    {
        /// <summary>Sets CreatedByUserId = actorId and CreatedOnDate = DateTime.Now where the entity has them.</summary>
        public static void CreateTracking<T>(this T entity, Guid actorId) where T : class
        {
            SetTracking(entity, "CreatedByUserId", "CreatedOnDate", actorId);
        }

        /// <summary>Sets LastModifiedByUserId = actorId and LastModifiedOnDate = DateTime.Now where the entity has them.</summary>
        public static void UpdateTracking<T>(this T entity, Guid actorId) where T : class
        {
            SetTracking(entity, "LastModifiedByUserId", "LastModifiedOnDate", actorId);
        }

        private static void SetTracking(object entity, string userProperty, string dateProperty, Guid actorId)
        {
            if (entity == null) return;
            var type = entity.GetType();

            var user = FindWritable(type, userProperty);
            if (user != null && (user.PropertyType == typeof(Guid) || user.PropertyType == typeof(Guid?)))
                user.SetValue(entity, actorId);

            var date = FindWritable(type, dateProperty);
            if (date != null && (date.PropertyType == typeof(DateTime) || date.PropertyType == typeof(DateTime?)))
                date.SetValue(entity, DateTime.Now);
        }

        private static PropertyInfo FindWritable(Type type, string name) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name == name && p.CanWrite)
                .OrderBy(p => p.DeclaringType == type ? 0 : 1)
                .FirstOrDefault();
    }
}
