/*
 * Internal one-byte command codes; the byte base type keeps every value within a single byte.
 */
namespace TachyonLink
{
    enum CMD : byte 
    {
        CMD_WRITEFLASH = 0xa1,
        CMD_WRITEFLASHENC = 0xa2,
        CMD_WRITEGRAPHICS = 0xa4,
        CMD_READFLASH = 0xa8,
        CMD_GETCRC8 = 0xaa,
        /// <summary>
        /// Not every code lies in 0xa1–0xdd: 0x2b, 0x61, 0x31 and 0x3f sit lower.
        /// </summary>
        CMD_ERASEFLASHPAGE = 0x2b,
        CMD_SETADDR = 0xaf,
        CMD_EEWIPE = 0x61,
        CMD_EXIT = 0xcf,
        CMD_START = 0xc1,
        CMD_SWITCHMODE_BOOT = 0xc7,
        CMD_SWITCHMODE_APP = 0xc8,
        CMD_GETDESCRIPTORS = 0x31,
        CMD_DIAG = 0x3f,
        CMD_GETSETTINGS = 0xda,
        CMD_WRITESETTINGS = 0xdd,
    }
}
