/*
 * Internal one-byte response codes: status replies, separate boot and app handshakes, and an
 * acknowledgement.
 */
namespace TachyonLink
{
    enum RESP : byte 
    {
        RESP_OK      = 0xd0,
        RESP_INVALID = 0xe1,
        RESP_UNDEFINED = 0xe2,
        RESP_ERROR = 0xe3,
        RESP_HANDSHAKE_BOOT = 0xbd,
        RESP_HANDSHAKE_APP = 0x9b,
        RESP_ACK = 0xa5,
    }
}
