/*
 * Schema exception that carries the line and column of a given XElement for error display.
 */
using System.Xml.Linq;
using System.Xml.Schema;
using TV_Schedule.Extensions;

namespace TV_Schedule.Exceptions
{
  public class XmlXElementException : XmlSchemaException
  {
    public XmlXElementException(XElement xElement, string message)
      : base(message, null, xElement.LineNumber(), xElement.LinePosition())
    {
    }
  }
}
