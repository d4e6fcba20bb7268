/*
 * Two scope members whose numeric values 0 and 1 are set explicitly.
 */
namespace NetFwTypeLib
{
    public enum NET_FW_SCOPE_
    {
        NET_FW_SCOPE_ALL = 0,
        NET_FW_SCOPE_LOCAL_SUBNET = 1
    }
}
