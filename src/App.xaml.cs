using System.Windows;
using System.Windows.Threading;
using TV_Schedule.Helper;

namespace TV_Schedule
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// Errors that reach the dispatcher (a bad schedule on Reload, a view that fails TV.dtd on
		/// Refresh) are shown instead of ending the program, so Reload can be clicked again.
		/// </summary>
		private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			Common.DisplayException(e.Exception);
			e.Handled = true;
		}
	}
}
