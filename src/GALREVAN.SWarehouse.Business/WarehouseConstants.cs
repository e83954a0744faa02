/*
 * Holds the warehouse module's name as a shared constant.
 */
namespace GALREVAN.SWarehouse.Business
{
    public class WarehouseConstants
    {
        public const string WarehouseModuleName = "Warehouse";
    }
}
