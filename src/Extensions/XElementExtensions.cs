/*
 * Reads an XElement's source line and column via IXmlLineInfo; both are zero unless line info was
 * loaded.
 */
using System.Xml;
using System.Xml.Linq;

namespace TV_Schedule.Extensions
{
  public static class XElementExtensions
  {
    #region line number extensions

    public static int LineNumber(this XElement xElement)
    {
      return ((IXmlLineInfo)xElement).LineNumber;
    }

    public static int LinePosition(this XElement xElement)
    {
      return ((IXmlLineInfo)xElement).LinePosition;
    }

    #endregion
  }
}
