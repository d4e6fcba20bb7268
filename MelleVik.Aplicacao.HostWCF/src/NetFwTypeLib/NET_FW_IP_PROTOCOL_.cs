/*
 * Holds one protocol member, NET_FW_IP_PROTOCOL_TCP, with a fixed numeric value.
 */
namespace NetFwTypeLib
{
    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_TCP = 6
    }
}
