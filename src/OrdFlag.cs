/*
 * Order action read from order_flag, matched case-insensitively.
 */
namespace IBosa
{
    public enum OrdFlag
    { 
        New = 0,
        Amend,
        Cancel
    }
}
