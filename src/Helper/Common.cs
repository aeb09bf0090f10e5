using System;
using System.Linq;
using System.Xml;
using TV_Schedule.AppCode.Enums;
using TV_Schedule.AppCode;
using System.Xml.Schema;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;

namespace TV_Schedule.Helper
{
    /// <summary>
    /// Static helpers for reading XML values, building episode keys and weekdays, and showing
    /// errors in a modal dialog.
    /// </summary>
    public static class Common
  {
    /// <summary>
    /// Key given to episodes without a date; negative so it never matches real date ticks, which
    /// are zero or more.
    /// </summary>
    public const int DATE_TBD_KEY = -1;

    #region Serialized XmlDocument/Element Helpers

    /// <summary>
    /// General purpose function to handle check for attributes or element values.
    /// </summary>
    public static object GetXmlValue(object value)
    {
      if (value == null)
        return null;

      // Exact type comparison, so subclasses of XmlAttribute or XmlElement fall through and are
      // returned unchanged.
      Type type = value.GetType();

      if (type == typeof(XmlAttribute))
        return ((XmlAttribute)value).Value;
      else if (type == typeof(XmlElement))
        return ((XmlElement)value).InnerText;
      else
        return value;
    }

    /// <summary>
    /// For objects of type XmlAttribute, returns the string value of the attribute.
    /// Otherwise it returns the exact same object value passed in.
    /// </summary>
    public static object GetXmlAttributeValue(object value)
    {
      // Throws on null, unlike GetXmlValue, which returns null.
      return value.GetType() == typeof(XmlAttribute) ? ((XmlAttribute)value).Value : value;
    }

    /// <summary>
    /// For XElements, get the value of the passed attribute.
    /// A search string may be optionally passed in to get the value for the attribute from an
    /// XElement's child.
    /// </summary>
    /// <param name="xElement">The XElement to get attribute value from.</param>
    /// <param name="element">An optional search string to get an XElement's child.</param>
    /// <param name="attribute">The attribute to return the value of.</param>
    public static string GetAttributeValue(XElement xElement, string element, string attribute)
    {
      // Every missing step (element, child or attribute) yields an empty string rather than null,
      // so callers can test with IsNullOrEmpty.
      if (xElement == null)
        return "";

      // An empty or null search string means the attribute is read from the element itself.
      var subElement = String.IsNullOrEmpty(element) ? xElement : xElement.XPathSelectElement(element);

      if (subElement == null)
        return "";

      var xAttribute = subElement.Attribute(attribute);

      if (xAttribute == null)
        return "";

      return xAttribute.Value;
    }

    public static long GetEpisodeKey(DateTime? date)
    {
      // Ticks of the date, or DATE_TBD_KEY when undated. For example, 1 Jan 2001 midnight gives
      // 631139040000000000.
      return date.HasValue ? date.Value.Ticks : DATE_TBD_KEY;
    }

    public static ShowDays GetShowDay(DateTime date)
    {
      string day = date.DayOfWeek.ToString();
      // Relies on ShowDays members being the first three letters of the English DayOfWeek name,
      // e.g. "Wednesday" becomes "Wed".
      day = day.Substring(0, 3);

      // Enum.Parse throws ArgumentException if ShowDays lacks the abbreviation.
      return (ShowDays)Enum.Parse(typeof(ShowDays), day);
    }

    #endregion

    #region Exception Display

    public static void DisplayException(Exception ex)
    {
      // XmlXElementException derives from XmlSchemaException, so element errors raised here also
      // get line and position shown.
      bool isXmlSchemaException = ex is XmlSchemaException;

      XmlSchemaException xmlSchemaException = null;

      if (ex is XmlSchemaException)
        xmlSchemaException = (XmlSchemaException)ex;

      // Message, then the optional XML location line, then the stack trace, each separated by
      // CRLF.
      DisplayModalDialog(ex.GetType().ToString(), String.Format("{0}{1}\r\n{2}",
        ex.Message,
        !isXmlSchemaException ? "" :
          String.Format("\r\nXML Document error on Line ({0} @ {1}): {2}",
            xmlSchemaException.LineNumber,
            xmlSchemaException.LinePosition,
            MainWindow.AdditionalErrorInfo),
        ex.StackTrace));

      // Reset so it applies to the next error
      MainWindow.AdditionalErrorInfo = "";
    }

    /// <summary>
    /// Blocks until closed; owned by the main window so it centres over it.
    /// </summary>
    private static void DisplayModalDialog(string title, string msg)
    {
      MessageBoxCustom msgbox = new MessageBoxCustom();

      msgbox.Owner = MainWindow.Instance;
      msgbox.Title = title;
      msgbox.lblMessage.Content = msg;

      msgbox.ShowDialog();
    }

    #endregion
  }
}
