/*
 * Lists three error states, with No_Error holding value zero.
 */
namespace IBosa
{
    #region Enums

    public enum ErrorStatus
    {
        No_Error = 0,
        Activating,
        Cancellation
    }
    #endregion
}
