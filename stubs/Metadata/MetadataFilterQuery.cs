// Stand-in for the Metadata module's filter query models (GALREVAN.Metadata.Models.Query); not the maker's code.
namespace GALREVAN.Metadata.Models.Query
{
    /// <summary>A query model that carries metadata filters.</summary>
    public interface IListMetadataFilterQuery
    {
        List<MetadataFilterQuery> MetaDataQueries { get; }
    }

    /// <summary>A group of filters; LinkCombineOperators "AND" (all filters must hold) or "OR"; CombineOperators joins it to the next group.</summary>
    public class MetadataFilterQuery
    {
        public string LinkCombineOperators { get; set; }
        public List<MetadataFilterObject> Filters { get; set; }
        public string CombineOperators { get; set; }
    }

    /// <summary>Comparisons on one metadata field.</summary>
    public class MetadataFilterObject
    {
        public string FieldName { get; set; }
        public string LinkCombineOperators { get; set; }
        public List<MetadataFilterCompare> Compare { get; set; }
    }

    /// <summary>One comparison: FieldOperator GE/LE/EQ/NEQ/LT/GT/INCLUDE, DataType DATE/NUMBER/LIST/text, FieldValues as text.</summary>
    public class MetadataFilterCompare
    {
        public string FieldOperator { get; set; }
        public string DataType { get; set; }
        public string FieldValues { get; set; }
    }
}
