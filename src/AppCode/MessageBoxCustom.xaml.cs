/*
 * A window whose scroll area is sized from the window's height and screen width.
 */
using System.Windows;

namespace TV_Schedule.AppCode
{
  public partial class MessageBoxCustom : Window
  {
    public MessageBoxCustom()
    {
      InitializeComponent();

      scrMessage.Height = Height;

      Width = SystemParameters.MaximizedPrimaryScreenWidth - 300;
      scrMessage.Width = Width;
    }
  }
}
