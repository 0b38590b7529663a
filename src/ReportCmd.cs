/*
 * Six report commands, numbered from zero in declaration order.
 */
namespace IBosa
{
    #region Enums
    public enum ReportCmd
    {
        PlaceOrder = 0,
        ModifyOrder,
        RequestOrdersBegin,
        RequestOrdersEnd,
        ClearLists,
        SaveAllOrders        
    }
    #endregion
}
