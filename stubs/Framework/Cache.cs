// Stand-in for the GALREVAN framework's cache (GALREVAN.Framework.Cache, .Cache.Integrations); not the maker's code.
using System.Collections.Concurrent;
using GALREVAN.Framework.Cache;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.Framework.Cache
{
    public interface ICacheService
    {
        /// <summary>The cached value of key, else the factory's result, which is cached unless null.</summary>
        Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory);

        /// <summary>Removes key; a key ending in '*' removes every key starting with what precedes the '*'.</summary>
        void Remove(string key);
    }

    /// <summary>In-process cache holding references (callers see the very instances they cached).</summary>
    public class InMemoryCacheService : ICacheService
    {
        private readonly ConcurrentDictionary<string, object> _items = new(StringComparer.Ordinal);

        public async Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory)
        {
            if (_items.TryGetValue(key, out var cached) && cached is T value)
            {
                return value;
            }

            var created = await factory();
            if (created != null)
            {
                _items[key] = created;
            }
            return created;
        }

        public void Remove(string key)
        {
            if (key == null) return;
            if (key.EndsWith('*'))
            {
                var prefix = key.Substring(0, key.Length - 1);
                foreach (var k in _items.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList())
                {
                    _items.TryRemove(k, out _);
                }
                return;
            }
            _items.TryRemove(key, out _);
        }
    }
}

namespace GALREVAN.Framework.Cache.Integrations
{
    public static class CacheServiceCollectionExtensions
    {
        /// <summary>Registers <see cref="ICacheService"/> as a singleton in-memory cache.</summary>
        public static IServiceCollection RegisterCacheComponents(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddSingleton<ICacheService, InMemoryCacheService>();
            return services;
        }
    }
}
