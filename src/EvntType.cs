/*
 * Enumerates seven event kinds, numbered from Status at zero.
 */
namespace IBosa
{
    #region Enums

    public enum EvntType
    {
        Status = 0,
        Exec,
        Error,
        Warning,
        Message,
        Connected,
        Disconnected
    }
    #endregion
}
