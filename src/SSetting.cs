using System;
using System.Xml.Serialization;

namespace TachyonLink
{
	/// <summary>
	/// One named device setting of size 1, 2 or 4 bytes. Serialized to XML with all fields as
	/// attributes; renaming any changes the file format.
	/// </summary>
	[Serializable]
	public struct SSetting
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public int    size;
		[XmlAttribute] public int    value;
	}
}
