// Stand-in for the GALREVAN framework's settings types (GALREVAN.Framework.Common.Configs); not the maker's code.
namespace GALREVAN.Framework.Common.Configs
{
    public class DBSettings
    {
        public string ConnectionString { get; set; }
    }
}
