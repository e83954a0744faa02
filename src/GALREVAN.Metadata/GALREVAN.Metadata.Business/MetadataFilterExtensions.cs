/*
 * Builds a PostgreSQL WHERE fragment that filters rows by name/value pairs stored as JSON arrays
 * in the entity's metadata columns, and fills a shared parameter dictionary with the values it
 * binds. The public overloads find the metadata columns of T by reflection. Each query group then
 * becomes a correlated COUNT over the union of all those columns' records. BuildMetadataFilter ORs
 * a group's filters, and BuildCompare emits one parameterized test per comparison. Parameter names
 * carry the group, filter and compare indices, so they stay distinct within one call.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Metadata.Models.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALREVAN.SWarehouse.Business
{
    public static class MetadataFilterExtensions
    {
        /// <summary>
        /// Returns an empty string when the query holds no groups, so callers can skip adding a
        /// clause.
        /// </summary>
        public static string BuildMetadataQuery<T>(this IListMetadataFilterQuery queryObject, Dictionary<string, object> conditionParameters)
        {
            if (queryObject.MetaDataQueries == null
                || !queryObject.MetaDataQueries.Any())
            {
                return string.Empty;
            }

            return BuildMetadataQuery<T>(queryObject.MetaDataQueries, conditionParameters);
        }

        public static string BuildMetadataQuery<T>(this List<MetadataFilterQuery> metadataQueries, Dictionary<string, object> conditionParameters)
        {
            // With no metadata column on T there is nothing to filter on, so the result is empty
            // and no parameters are added.
            var columns = GetMetadataColumns<T>();
            if (columns.Any() == false)
            {
                return string.Empty;
            }

            var strTableTotalOpen = string.Empty;
            var strTableDataUnion = string.Empty;
            foreach (var column in columns)
            {
                // Each column gets a test that its text starts with '[', that is, holds a JSON
                // array. The leading "OR " is cut off later with [3..].
                strTableTotalOpen +=
                    $@"OR ""{column}"" ~ '^\s*\[' ";

                // Each element of each column's array becomes a FieldName/FieldValues row typed
                // citext, so comparisons ignore case. UNION drops duplicate rows, so an identical
                // pair found in two columns counts once.
                strTableDataUnion =
                    @$"{strTableDataUnion}UNION SELECT ""{"FieldName"}"",""{"FieldValues"}"" FROM jsonb_to_recordset(""{column}""::text::jsonb) " +
                    @$"AS x(""{"FieldName"}"" citext, ""{"FieldValues"}"" citext) ";
            }

            var strQueryWhere = string.Empty;
            for (var indexQuery = 0; indexQuery < metadataQueries.Count; indexQuery++)
            {
                var strMetadataQuery = BuildMetadataFilter(indexQuery, metadataQueries[indexQuery], conditionParameters);
                if (strMetadataQuery == string.Empty)
                    continue;

                // A group matches when enough union rows pass its filter. With
                // LinkCombineOperators exactly "AND" (this check is case-sensitive), the count
                // must reach the number of filters; for example, 3 filters gives @GroupCheck_0 =
                // "3". Otherwise one row is enough. The value is stored as a string and cast to
                // int in SQL.
                var paramNameCheckGroup = $"@GroupCheck_{indexQuery}";
                var filterCheck = metadataQueries[indexQuery].LinkCombineOperators == "AND"
                            ? metadataQueries[indexQuery].Filters.Count.ToString()
                            : "1";

                conditionParameters.Add(paramNameCheckGroup, filterCheck);

                // The operator joining group i to the groups before it is read from group i-1's
                // CombineOperators. The first group has none.
                var combineOperators = indexQuery == 0 ? string.Empty : GetCombineOperator(metadataQueries[indexQuery - 1].CombineOperators);
                // [5..] removes the leading "UNION" so the subquery starts with SELECT.
                strQueryWhere += $@"{combineOperators} ((SELECT COUNT(1) FROM ({strTableDataUnion[5..]}) AS ""{"MetaField"}"" {strMetadataQuery}) >= CAST({paramNameCheckGroup} AS int)) ";
            }

            if (strQueryWhere == string.Empty)
            {
                return string.Empty;
            }

            // The array-shape test and the group tests must both hold. [3..] strips the first "OR
            // ".
            strQueryWhere = $@"({strTableTotalOpen[3..]}) AND ({strQueryWhere})";
            return strQueryWhere;
        }

        /// <summary>
        /// ORs the filters of one group into a "WHERE (...)" clause. Returns an empty string when
        /// there are no filters or when every filter produced nothing.
        /// </summary>
        private static string BuildMetadataFilter(int indexQuery, MetadataFilterQuery metadataQuery, Dictionary<string, object> conditionParameters)
        {
            if (metadataQuery.Filters == null
                || !metadataQuery.Filters.Any())
            {
                return string.Empty;
            }

            var strFilter = string.Empty;
            for (var indexFilter = 0; indexFilter < metadataQuery.Filters.Count; indexFilter++)
            {
                var strCompare = BuildMetadataCompare(indexQuery, indexFilter, metadataQuery.Filters[indexFilter], conditionParameters);
                if (strCompare == string.Empty)
                    continue;

                // [3..] strips the operator before the filter's first compare. "AND" leaves " ("
                // and "OR " is removed fully, so both leave valid SQL.
                strFilter = $@"{strFilter}OR ({strCompare[3..]}) ";
            }

            if (strFilter != string.Empty)
            {
                strFilter = $@"WHERE ({strFilter[3..]})";
            }

            return strFilter;
        }

        /// <summary>
        /// Concatenates every compare of a filter, each already prefixed with the filter's
        /// LinkCombineOperators, so all compares within one filter are joined by that single
        /// operator.
        /// </summary>
        private static string BuildMetadataCompare(int indexQuery, int indexFilter, MetadataFilterObject metadataFilter, Dictionary<string, object> conditionParameters)
        {
            if (metadataFilter.Compare == null
                || !metadataFilter.Compare.Any())
            {
                return string.Empty;
            }

            var strFilter = string.Empty;
            for (var indexCompare = 0; indexCompare < metadataFilter.Compare.Count; indexCompare++)
            {
                strFilter += BuildCompare(indexQuery, indexFilter, indexCompare, metadataFilter, conditionParameters);
            }

            return strFilter;
        }

        private static string BuildCompare(int indexQuery, int indexFilter, int indexCompare, MetadataFilterObject metadataFilter, Dictionary<string, object> conditionParameters)
        {
            var indexText = $"{indexQuery}_{indexFilter}_{indexCompare}";
            var strFieldName = $"@{"FieldName"}_{indexText}";
            var strFieldValues = $"@{"FieldValues"}_{indexText}";
            var fieldOperator = GetOperator(metadataFilter.Compare[indexCompare].FieldOperator);
            var strFilterFieldName = $"\"{"FieldName"}\" = CAST({strFieldName} AS citext)";

            conditionParameters.Add(strFieldName, metadataFilter.FieldName);
            string strCompare;
            switch (metadataFilter.Compare[indexCompare].DataType.ToUpper())
            {
                // SQL does not fix the order in which AND operands run, and other fields' values
                // may not be valid dates. The CASE therefore casts FieldValues only on rows whose
                // FieldName matches. NULLIF turns an empty string into NULL, which fails the
                // comparison. The parameter is parsed by Convert.ToDateTime under the current
                // culture.
                case "DATE":
                    conditionParameters.Add(strFieldValues, Convert.ToDateTime(metadataFilter.Compare[indexCompare].FieldValues));
                    strCompare = $"({strFilterFieldName} AND (CASE WHEN {strFilterFieldName} THEN CAST(NULLIF(\"{"FieldValues"}\", '') AS date) END) {fieldOperator} {strFieldValues})";
                    break;
                case "NUMBER":
                    // Parsed with the invariant culture, so "12.5" reads as twelve and a half
                    // whatever the server culture.
                    conditionParameters.Add(strFieldValues, Convert.ToDecimal(metadataFilter.Compare[indexCompare].FieldValues, System.Globalization.CultureInfo.InvariantCulture));
                    strCompare = $"({strFilterFieldName} AND (CASE WHEN {strFilterFieldName} THEN CAST(NULLIF(\"{"FieldValues"}\", '') AS numeric) END) {fieldOperator} {strFieldValues})";
                    break;
                default:
                    conditionParameters.Add(strFieldValues, metadataFilter.Compare[indexCompare].FieldValues);
                    // LIST wraps the value in '%', so with INCLUDE (LIKE) it matches anywhere in
                    // FieldValues. The DataType check ignores case.
                    if ("LIST"==metadataFilter.Compare[indexCompare].DataType.ToUpper())
                    {
                        strCompare = $"({strFilterFieldName} AND \"{"FieldValues"}\" {fieldOperator} '%' || {strFieldValues} || '%' )";
                    }
                    else
                    {
                        strCompare = $"({strFilterFieldName} AND \"{"FieldValues"}\" {fieldOperator} CAST({strFieldValues} AS citext))";

                    }
                    break;
            }

            // The prefix is the filter's link operator, and the caller strips the first one.
            return $"{GetCombineOperator(metadataFilter.LinkCombineOperators)} {strCompare} ";
        }

        /// <summary>
        /// Collects column names from public properties named exactly MetadataContentJson,
        /// MetadataJson or Metadata, in reflection order. Adds MetadataContent last when T
        /// implements IMetadataContent.
        /// </summary>
        private static List<string> GetMetadataColumns<T>()
        {
            var columns = new List<string>();
            foreach (var p in typeof(T).GetProperties())
            {
                if (p.Name == "MetadataContentJson")
                {
                    columns.Add("MetadataContentJson");
                }

                if (p.Name == "MetadataJson")
                {
                    columns.Add("MetadataJson");
                }

                if (p.Name == "Metadata")
                {
                    columns.Add("Metadata");
                }
            }

            var hasMetadataContent = typeof(T).GetInterfaces().Any(x => x == typeof(IMetadataContent));
            if (hasMetadataContent)
            {
                columns.Add("MetadataContent");
            }

            return columns;
        }

        /// <summary>
        /// Maps operator codes without regard to case; for example, "include" gives LIKE. Any
        /// unknown code falls back to "=". ToUpper on a null code throws.
        /// </summary>
        private static string GetOperator(string fieldOperator)
        {
            return fieldOperator.ToUpper() switch
            {
                "GE" => ">=",
                "LE" => "<=",
                "EQ" => "=",
                "NEQ" => "<>",
                "LT" => "<",
                "GT" => ">",
                "INCLUDE" => "LIKE",
                _ => "=",
            };
        }

        /// <summary>
        /// Only "OR", in any case, yields OR. Null or any other text yields AND.
        /// </summary>
        private static string GetCombineOperator(string combineOperator)
        {
            return string.Equals(combineOperator, "OR", StringComparison.OrdinalIgnoreCase) ? "OR" : "AND";
        }
    }
}
