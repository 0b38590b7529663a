/*
 * Buy and sell pairs for market, stop, limit, market-close and limit-close orders.
 */
namespace IBosa
{
    #region Enums

    public enum OrderType
    {
        BuyMarket = 0,
        SellMarket,
        BuyStop,
        SellStop,
        BuyLimit,
        SellLimit,
        BuyMarketClose , 
        SellMarketClose , 
        BuyLimitClose , 
        SellLimitClose       
    }
    #endregion
}
