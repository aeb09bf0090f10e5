using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TV_Schedule.Helper;

namespace TV_Schedule.Converters
{
  public class CategoryVisibility :
    IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Null shows the element; otherwise the attribute or element text, or a Visibility already
      // set, is parsed as the Visibility to use.
      return value == null ? Visibility.Visible : Enum.Parse(typeof(Visibility), Common.GetXmlValue(value).ToString());
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return value;
    }
  }
}
