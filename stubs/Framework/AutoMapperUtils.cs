// Stand-in for the GALREVAN framework's mapping helpers (GALREVAN.Framework.Common.AutoMapperUtils, on AutoMapper); not the maker's code.
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using AutoMapper;

namespace GALREVAN.Framework.Common
{
    public static class AutoMapperUtils
    {
        private static readonly ConcurrentDictionary<(Type, Type), IMapper> Mappers = new();
        private static readonly ConcurrentDictionary<(Type, Type), IMapper> IgnoreNullMappers = new();

        /// <summary>New TDest with the members of source copied by name (AutoMapper conventions); null source gives default.</summary>
        public static TDest AutoMap<TSource, TDest>(this TSource source)
        {
            if (source == null) return default;
            return GetMapper<TSource, TDest>().Map<TSource, TDest>(source);
        }

        /// <summary>Maps every item of the list; null list gives null.</summary>
        public static List<TDest> AutoMap<TSource, TDest>(this List<TSource> source)
        {
            if (source == null) return null;
            var mapper = GetMapper<TSource, TDest>();
            return source.Select(x => x == null ? default : mapper.Map<TSource, TDest>(x)).ToList();
        }

        /// <summary>Same page with its Content mapped.</summary>
        public static Pagination<TDest> AutoMap<TSource, TDest>(this Pagination<TSource> source)
        {
            if (source == null) return null;
            return new Pagination<TDest>
            {
                CurrentPage = source.CurrentPage,
                PageSize = source.PageSize,
                TotalPages = source.TotalPages,
                TotalRecords = source.TotalRecords,
                NumberOfRecords = source.NumberOfRecords,
                Content = source.Content == null ? null : AutoMap<TSource, TDest>(source.Content.ToList())
            };
        }

        /// <summary>A mapper whose Map(src, dest) copies only the source members that are not null onto dest.</summary>
        public static IMapper GetIgnoreNullMapper<TSource, TDest>()
        {
            return IgnoreNullMappers.GetOrAdd((typeof(TSource), typeof(TDest)), _ =>
                new MapperConfiguration(cfg =>
                {
                    cfg.CreateMap<TSource, TDest>()
                        .ForAllMembers(opt => opt.Condition((src, dest, srcMember) => srcMember != null));
                    AddNestedMaps(cfg, typeof(TSource), typeof(TDest), new HashSet<(Type, Type)> { (typeof(TSource), typeof(TDest)) });
                }).CreateMapper());
        }

        private static IMapper GetMapper<TSource, TDest>()
        {
            return Mappers.GetOrAdd((typeof(TSource), typeof(TDest)), _ =>
                new MapperConfiguration(cfg =>
                {
                    cfg.CreateMap<TSource, TDest>();
                    AddNestedMaps(cfg, typeof(TSource), typeof(TDest), new HashSet<(Type, Type)> { (typeof(TSource), typeof(TDest)) });
                }).CreateMapper());
        }

        // Same-named members whose types differ and are both classes (or lists of classes) get a map of their own,
        // so that e.g. an entity's List<StockMove> maps onto a model's List<StockMoveModel>. Same types are copied by reference.
        private static void AddNestedMaps(IMapperConfigurationExpression cfg, Type source, Type dest, HashSet<(Type, Type)> seen)
        {
            foreach (var destProp in dest.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
            {
                var srcProp = source.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(p => p.CanRead && string.Equals(p.Name, destProp.Name, StringComparison.OrdinalIgnoreCase));
                if (srcProp == null) continue;

                var srcType = ElementType(srcProp.PropertyType) ?? srcProp.PropertyType;
                var destType = ElementType(destProp.PropertyType) ?? destProp.PropertyType;
                if (srcType == destType || !IsComplex(srcType) || !IsComplex(destType)) continue;
                if (destType.IsAssignableFrom(srcType)) continue;
                if (!seen.Add((srcType, destType))) continue;

                cfg.CreateMap(srcType, destType);
                AddNestedMaps(cfg, srcType, destType, seen);
            }
        }

        private static bool IsComplex(Type type) =>
            type.IsClass && type != typeof(string) && !typeof(IEnumerable).IsAssignableFrom(type)
            && type.GetConstructor(Type.EmptyTypes) != null;

        private static Type ElementType(Type type)
        {
            if (type == typeof(string)) return null;
            if (type.IsArray) return type.GetElementType();
            var enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0];
        }
    }
}
