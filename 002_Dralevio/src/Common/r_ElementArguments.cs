/*
 * An XML-serializable pair of strings, written as the Path and Type attributes of the enclosing
 * element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;



namespace Dralevio.Common
{
public struct r_ElementArguments
{

[XmlAttribute ("Path")]
public string ms_Path;

[XmlAttribute ("Type")]
public string ms_TypeName;

} // structure r_ElementArguments



} // namespace Dralevio.Common
