// Stand-in for the GALREVAN framework's shared entity types (GALREVAN.Framework.Entities: ACL, .Enums, .Metadata); not the maker's code.
using GALREVAN.Framework.Entities.Enums;

namespace GALREVAN.Framework.Entities
{
    /// <summary>Access list of an object.</summary>
    public class ACLObject
    {
        public List<ACLItem> ACLItems { get; set; } = new();
    }

    /// <summary>One grantee of an access list.</summary>
    public class ACLItem
    {
        public string ObjectId { get; set; }
        public string ObjectName { get; set; }
        public AccessType AccessType { get; set; }
        public ObjectType ObjectType { get; set; }
    }
}

namespace GALREVAN.Framework.Entities.Enums
{
    public enum AccessType
    {
        Full = 0
    }

    public enum ObjectType
    {
        User = 0
    }
}

namespace GALREVAN.Framework.Entities.Metadata
{
    /// <summary>An object carrying metadata fields as a list.</summary>
    public interface IMetadataContentObjs
    {
        List<MetadataValue> MetadataContentObjs { get; set; }
    }

    /// <summary>An entity whose MetadataContent column holds its metadata fields as JSON.</summary>
    public interface IMetadataContent
    {
        string MetadataContent { get; set; }
    }

    /// <summary>One metadata field: its name and its value(s) as text.</summary>
    public class MetadataValue
    {
        public string FieldName { get; set; }
        public string FieldValues { get; set; }
    }
}
