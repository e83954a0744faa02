/*
 * Empty subclass of DBSettings, giving the warehouse database settings a type of their own.
 */
using GALREVAN.Framework.Common.Configs;

namespace GALREVAN.SWarehouse.DB.Configs
{
    public class WarehouseDBSettings : DBSettings
    {
    }
}
