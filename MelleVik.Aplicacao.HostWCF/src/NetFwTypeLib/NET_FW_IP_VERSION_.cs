/*
 * Holds one version member, NET_FW_IP_VERSION_ANY, with a fixed numeric value.
 */
namespace NetFwTypeLib
{
    public enum NET_FW_IP_VERSION_
    {
        NET_FW_IP_VERSION_ANY = 2
    }
}
