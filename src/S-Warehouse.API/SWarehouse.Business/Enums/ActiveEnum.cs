/*
 * Names the two activity states, stored as 1 and 0.
 */
namespace SWarehouse.Business.Enums
{
    public enum Active
    {
        isActive=1,
        isDeactive=0
    }
}
