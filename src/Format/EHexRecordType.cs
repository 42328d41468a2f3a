/*
 * Intel HEX record type bytes, 0 to 5, as an internal byte enum.
 */
namespace TachyonLink.Format
{
	enum EHexRecordType : byte
	{
	    DATA = 0,
	    END_OF_FILE = 1,
	    EXTENDED_SEGMENT_ADDRESS = 2,
	    START_SEGMENT_ADDRESS = 3,
	    EXTENDED_LINEAR_ADDRESS = 4,
	    START_LINEAR_ADDRESS = 5,
	}
}
