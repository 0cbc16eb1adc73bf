/*
 * Result codes for network loads. Only success, value zero, is defined.
 */
namespace Zero.Plugins.UpdateSys
{
    public enum LoadNetResultType
    {
        LOADRESULT_SUCCEED = 0,
    }
}
