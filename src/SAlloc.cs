/*
 * Name and integer address pair that XmlSerializer writes as XML attributes, not child elements.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace TachyonLink
{
	[Serializable]
	public struct SAlloc
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public int    addr;
	}
}
