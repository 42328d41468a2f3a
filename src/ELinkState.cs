/*
 * Public link states numbered 0 to 4, with a separate idle state for boot mode.
 */
namespace TachyonLink
{
    public enum ELinkState
    {
		Disconnected = 0,
		Connecting   = 1,
		Idle         = 2,
		Idle_BOOT    = 3,
        Busy         = 4, 
	}
}
