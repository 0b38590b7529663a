/*
 * Nine order states numbered from zero, ending with NA.
 */
namespace IBosa
{
    public enum OrderStatus
    {
        New		 = 0 ,
        PendingSubmit,
        PreSubmitted,
        Submitted,
        PendingCancel,
        PendingCancelReplace,
        Canceled,
        Filled,
        NA
    }
}
