/*
 * Holds a device's flash page size as a 32-bit unsigned value.
 */
using System;

namespace TachyonLink
{
    class Device
    {
        public UInt32 FlashPageSize;
    }
}
