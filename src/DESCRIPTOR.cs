/*
 * Public descriptor identifiers numbered from 0x01, with installed graphics at 0x10.
 */
namespace TachyonLink
{
    public enum DESCRIPTOR
    {
        DESCR_HWVER = 0x01,
        DESCR_BOOTVER = 0x02,
        DESCR_FWVER = 0x03,
        DESCR_INSTALLEDGRAPHICS = 0x10,
    }
}
