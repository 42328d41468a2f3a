/*
 * Public graphics pack kinds; None is 0xFF rather than zero, so a default value is not None.
 */
namespace TachyonLink
{
	public enum EGraphicsPackType
	{
		None     = 0xFF,
		Original = 0x42,
		Custom   = 0x64,
	}
}
