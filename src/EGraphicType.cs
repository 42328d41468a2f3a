/*
 * Public kinds of graphic: a single image, an array of images, or a font.
 */
namespace TachyonLink
{
	public enum EGraphicType
	{
	    Image = 0,
	    ImageArray = 1,
	    Font = 2,
	}
}
