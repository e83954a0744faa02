/*
 * Pairs one object's identity, given as id, name, code and type strings, with a decimal Quantity
 * that defaults to 0 when not set, giving one row of quantity per object.
 */
namespace GALREVAN.SWarehouse.Business.Models.StockQuant
{
    public class StockQuantCountByObjectIdModel
    {
         public string ObjectId
         {
              get;
              set;
         }
         public string ObjectName
         {
              get;
              set;
         }
         public string ObjectCode
         {
              get;
              set;
         }
         public string ObjectType
         {
              get;
              set;
         }
         public decimal Quantity
         {
              get;
              set;
         }
    }
}
