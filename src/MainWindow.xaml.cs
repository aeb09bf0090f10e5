/*
 * Drives a small window that shows a TV episode schedule, either for one chosen day or for a
 * filtered view. The constructor positions the window, sets the shown date to today, arms a
 * midnight timer, and starts a one-shot timer whose first tick runs Reload after construction.
 * Reload reads and validates the schedule XML through PreProcessEps into the Episodes dictionary.
 * Refresh then asks ProcessEps for a view document and binds it to the main panel. The click
 * handlers change the date or the mode flags held on processEps and then call Refresh; each mode
 * switch starts from ShowDate or ShowNotDate, so only the newly chosen filter stays set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;

using TV_Schedule.AppCode;
using TV_Schedule.AppCode.Enums;
using TV_Schedule.AppCode.Serialised;
using TV_Schedule.Helper;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace TV_Schedule
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>

	public partial class MainWindow : Window, INotifyPropertyChanged
	{
        #region Constants

        private const string VERSION = "3.57";
        private const bool USE_DEBUG_XML = false;

		/// <summary>
		/// Schedule file path under the user's Documents folder; when USE_DEBUG_XML is true the
		/// file name gets a "-Debug" suffix, giving Schedule-Debug.xml instead of Schedule.xml.
		/// </summary>
		private static string TV_SCHEDULE_LOC = string.Format(@"{0}\Afzal\Personal\TV Schedule\Schedule{1}.xml",
						 Environment.GetFolderPath(Environment.SpecialFolder.Personal), USE_DEBUG_XML ? "-Debug" : "");

        /// <summary>
        /// Root share for show folders; a right-click on a show title appends that show's folder
        /// name from its Tag.
        /// </summary>
        private const string DIR_LOC = @"\\media-server.example\TV\";

        #endregion Constants

        #region ManageData

        public static string AdditionalErrorInfo { get; set; }

        public static MainWindow Instance { get; set; }

        /// <summary>
        /// Filled by reference in Reload, so it is null until the first load has run.
        /// </summary>
        private Dictionary<long, List<TVEpisode>> Episodes { get; set; }

        private readonly PreProcessEps preProcessEps = new PreProcessEps();
        private readonly ProcessEps processEps = new ProcessEps();

        private Visibility _DetailsVisibility;
        public Visibility DetailsVisibility
        {
            // The setter raises PropertyChanged so bound detail elements appear on mouse enter and
            // collapse again on mouse leave.
            get => _DetailsVisibility;
            set
            {
                _DetailsVisibility = value;
                OnPropertyChanged("DetailsVisibility");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so a subscriber removed between the null check and
            // the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Records which mouse button chose the current stat or show-all filter, and is null when
        /// none is active. A second click with the same button turns the filter off; a click with
        /// the other button re-applies the filter instead.
        /// </summary>
        public bool? IsStatFilterLeftClick { get; set; }

        private bool IsDaySelectorVisible { get; set; }
        private DispatcherTimer IncrementDay = new DispatcherTimer();
        private DispatcherTimer InitialReload = new DispatcherTimer();

		/// <summary>
		/// In stat filter mode the arrows step a week at a time; otherwise they step one day.
		/// </summary>
		private int DaysToChange => processEps.IsStatFilter ? 7 : 1;

		#endregion ManageData


		#region Main

		public MainWindow()
		{
			InitializeComponent();

            Instance = this;

            // The version appears only in the header tooltip.
            gdHeader.ToolTip = Title + ": Version " + VERSION;

            SetPosition();
            HideControls();
            ShowInTaskbar = true;

			processEps.Date = DateTime.Today;

			IncrementDay.Tick += IncrementDay_Tick;
			// Schedules the first midnight tick; each tick reschedules itself.
			ScheduleNextDay();

			InitialReload.Tick += (s, e) => Reload();
			// 10 ticks is one microsecond, so Reload runs almost at once, but on the dispatcher
			// after the constructor returns. Reload stops this timer, so it fires only once.
			InitialReload.Interval = new TimeSpan(10);
			InitialReload.Start();
		}

		#endregion Main

		#region Methods

		private void Reload()
		{
			try
			{
                // Stopping here makes the startup timer one-shot; it also means a manual Reload
                // never restarts it.
                InitialReload.Stop();

				var episodes = this.Episodes;

				var tv = preProcessEps.LoadAndValidateTvScheduleXml(TV_SCHEDULE_LOC);
                // Episodes is passed by reference so the preprocessor can fill or replace the
                // dictionary, which starts out null.
                preProcessEps.ProcessEpisodes(tv, ref episodes);

                this.Episodes = episodes;

				// Statistics are reset after the new data is loaded and before Refresh rebuilds
				// the view.
				Statistic.InitialiseStats();

			   	Refresh();
				// Hides the day selector after every reload; the IsDaySelectorVisible flag is left
				// as it is.
				SetDaySelectorVisibility(false);
			}
			catch (Exception)
			{
				throw;
			}
		}

		private void Refresh()
		{
			// Closing the popup first means that picking a date in the calendar also closes it.
			CloseCalendarPopup();

			try
			{
				var tv = processEps.Refresh(Episodes);
				BindXml(tv);
				// Rebuilt on every refresh because the labels are offsets from the current date.
				RenderDaySelectorDays();
			}
			catch (Exception)
			{
				throw;
			}
		}

		private void BindXml(XDocument tv)
		{
			this.spApp.DataContext = this.processEps.BindXml(tv);
		}

		public void ChangeDay(int changeBy)
			=> processEps.Date = processEps.Date.AddDays(changeBy);

		private void HideControls()
		{
			lblClose.Visibility = Visibility.Collapsed;
			spControls.Visibility = Visibility.Collapsed;
			this.DetailsVisibility = Visibility.Collapsed;
		}

		private void CloseCalendarPopup()
			=> popCalendar.IsOpen = false;

		private void ScheduleNextDay()
		{
            // Interval until the next local midnight, computed from UTC ticks. For example, at
            // 22:30 the timer fires 1.5 hours later.
            IncrementDay.Interval = new TimeSpan(DateTime.Today.AddDays(1).ToUniversalTime().Ticks - DateTime.Now.ToUniversalTime().Ticks);
			IncrementDay.Start();
		}

		private void RenderDaySelectorDays()
		{
            spDaySelector.Children.Clear();

			// Builds seven labels for the seven days after the shown date, with Tag holding the
			// offset 1 to 7. If Monday is shown, the labels read Tu, We, Th, Fr, Sa, Su, Mo.
			for (int i = 1; i <= 7; i++)
			{
				DateTime day = processEps.Date.AddDays(i);
				// Only the first two letters of the English day name are kept, so Tuesday becomes
				// "Tu".
				string dayOfWeek = day.DayOfWeek.ToString().Substring(0, 2);
				Label daySelector = new Label();
				daySelector.Name = "lblDaySelector_" + dayOfWeek;
				daySelector.Content = dayOfWeek;
				daySelector.ToolTip = day;
				daySelector.Tag = i;
				daySelector.Style = (Style)MyRoot.FindResource("styleDaySelector");
				daySelector.MouseDown += lblDaySelector_MouseDown;
				spDaySelector.Children.Add(daySelector);
			}
		}

		private void SetDaySelectorVisibility(bool isDaySelectorVisible)
		{
			spDaySelector.Visibility = isDaySelectorVisible ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Returns to the plain day view: it clears every mode flag and both filter strings and
		/// shows the day arrows.
		/// </summary>
		private void ShowDate()
		{
			processEps.ShowAll = false;
			processEps.NoDate = false;
			processEps.WrongDate = false;
			processEps.StatFilterString = "";
			processEps.ShowFilterString = "";
			processEps.IsStatFilter = false;
			processEps.IsShowFilter = false;
			this.lblPrev.Visibility = Visibility.Visible;
            this.lblNext.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Enters a non-date mode with at most the given flags set, and hides the arrows, the
		/// calendar and the day selector. Hidden, rather than Collapsed, keeps the arrows' layout
		/// space. Called with no arguments, it clears every mode so the caller can set its own
		/// filter.
		/// </summary>
		private void ShowNotDate(bool noDate = false, bool showAll = false, bool wrongDate = false)
		{
			processEps.NoDate = noDate;
			processEps.ShowAll = showAll;
			processEps.WrongDate = wrongDate;
			processEps.StatFilterString = "";
			processEps.ShowFilterString = "";
			processEps.IsStatFilter = false;
			processEps.IsShowFilter = false;
			// In show-all mode the stat filter string is the Total name, so the Total stat reads
			// as selected.
			if (showAll) processEps.StatFilterString = Statistics.Total.ToString();
			this.lblPrev.Visibility = Visibility.Hidden;
            this.lblNext.Visibility = Visibility.Hidden;
			popCalendar.IsOpen = false;
			spDaySelector.Visibility = Visibility.Collapsed;
		}

		private void SetPosition()
		{
            double top = Properties.Settings.Default.Top;
			double left = Properties.Settings.Default.Left;
			top = 200;
			left = 700;
			// Each coordinate is applied only if it does not exceed the primary screen's size.
			if (top <= SystemParameters.PrimaryScreenHeight) Top = top;
			if (left <= SystemParameters.PrimaryScreenWidth) Left = left;
		}

		#endregion

		#region Main Window Events

		private void MyRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// The popup is closed before the window is dragged.
				CloseCalendarPopup();

				DragMove();
			}
		}

		private void MyRoot_MouseEnter(object sender, MouseEventArgs e)
		{
			lblClose.Visibility = Visibility.Visible;
			spControls.Visibility = Visibility.Visible;
			this.DetailsVisibility = Visibility.Visible;
		}

		private void MyRoot_MouseLeave(object sender, MouseEventArgs e)
		{
			HideControls();
		}

		private void MyRoot_Closing(object sender, CancelEventArgs e)
		{
		}

		#endregion

		#region Schedule Next Day

		private void IncrementDay_Tick(object sender, EventArgs e)
		{
			// Advances only if the shown date is yesterday, that is, it was today before midnight
			// passed. A date the user moved to is left alone.
			if (processEps.Date.Date == DateTime.Today.AddDays(-1))
			{
				IncrementDay.Stop();
				ChangeDay(1);
				Refresh();
			}

			// Re-arms the timer for the following midnight whether or not the day changed.
			ScheduleNextDay();
		}

		#endregion Schedule Next Day

		#region Click

		private void lblDay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The day selector toggles only in the date view.
			if (processEps.IsDate)
			{
				IsDaySelectorVisible = !IsDaySelectorVisible;
				SetDaySelectorVisibility(IsDaySelectorVisible);
			}
		}

		private void lblDate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (processEps.IsDate)
			{
				// On opening, the calendar is synced to the shown date. If this changes the
				// selection, SelectedDatesChanged runs Refresh before the popup opens.
				if (popCalendar.IsOpen == false) calCalendar.SelectedDate = calCalendar.DisplayDate = processEps.Date;
				popCalendar.IsOpen = !popCalendar.IsOpen;
			}

			// Marks the click handled so the window-level handler does not close the popup that
			// was just opened.
			e.Handled = true;
		}

		private void calCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
		{
			if (calCalendar.SelectedDate.HasValue)
			{
				processEps.Date = calCalendar.SelectedDate.Value;
				Refresh();
			}
		}

		private void lblToday_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			processEps.Date = DateTime.Today;
			ShowDate();
			Refresh();
		}

		private void lblToday_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Right-clicking Today jumps to yesterday instead.
			processEps.Date = DateTime.Today.AddDays(-1);
			ShowDate();
			Refresh();
		}

		private void lblWrongDate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (processEps.WrongDate)
				ShowDate();
			else
				ShowNotDate(wrongDate: true);
			Refresh();
		}

		private void lblNoDate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (processEps.NoDate)
				ShowDate();
			else
				ShowNotDate(noDate: true);
			Refresh();
		}

		private void lblShowAll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			ToggleShowAll(true);
		}

		private void ToggleShowAll(bool isLeftClick)
		{
			// Turns show-all off only when it is already on and the same mouse button is used.
			// Example: a left click shows all, a right click keeps show-all but records the right
			// button, and a second right click returns to the date view.
			if (processEps.ShowAll && IsStatFilterLeftClick == isLeftClick)
			{
				IsStatFilterLeftClick= null;
				ShowDate();
			}
			else
			{
				IsStatFilterLeftClick = isLeftClick;
                ShowNotDate(showAll: true);
			}
			Refresh();
		}

		private void lblPrev_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			ChangeDay(-DaysToChange);
			Refresh();
		}

		private void lblPrev_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The right-click arrows always move a full week, whatever the mode.
			ChangeDay(-7);
			Refresh();
		}

		private void lblReload_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Reload();
		}

		private void lblReload_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Opens the schedule file with whatever program the system associates with it.
			System.Diagnostics.Process.Start(TV_SCHEDULE_LOC);
		}

		private void lblNext_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			ChangeDay(DaysToChange);
			Refresh();
		}

		private void lblNext_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			ChangeDay(7);
			Refresh();
		}

		private void lblClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// No is the default button, so pressing Enter does not close the window.
			MessageBoxResult result = MessageBox.Show("Are you sure that you want to close this application?", "Close Application?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
			if (result == MessageBoxResult.Yes)
			{
				Close();
			}
		}

		private void lblDaySelector_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Label day = (Label)sender;
			int daysToAdd = Convert.ToInt32(day.Tag.ToString());
			// The offset comes from the label's Tag, set to 1 to 7 by RenderDaySelectorDays.
			processEps.Date = processEps.Date.AddDays(daysToAdd);
			Refresh();
		}

		private void lblStat_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			StatFilter(sender, true);
		}

		private void lblStat_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			StatFilter(sender, false);
		}

		private void StatFilter(object sender, bool isLeftClick)
		{
			Label stat = (Label)sender;
			string statString = Common.GetXmlAttributeValue(stat.Tag).ToString();
			// A Tag whose value is not a Statistics name does nothing.
			bool parse = Enum.TryParse<Statistics>(statString, out Statistics statEnum);
			if (parse)
			{
				if (statEnum == Statistics.Total)
					ToggleShowAll(isLeftClick);
				else
				{
					if (processEps.StatFilterString == statString
						&& IsStatFilterLeftClick == isLeftClick)
					{
						IsStatFilterLeftClick = null;
						ShowDate();
					}
					else
					{
						// ShowDate clears any earlier filter before this stat's filter is set.
						// Setting IsStatFilter also makes the arrows step by seven days.
						ShowDate();
						processEps.StatFilterString = statString;
						processEps.IsStatFilter = true;
						IsStatFilterLeftClick = isLeftClick;
					}
					Refresh();
				}
			}
		}

		private void spCategoryHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			StackPanel sp = (StackPanel)sender;
			
			sp.Tag = Common.GetXmlValue(sp.Tag);
			// Flips between Collapsed and Visible and stores the new value back in Tag for the
			// next click.
			Visibility visibility = (sp.Tag.ToString() == Visibility.Collapsed.ToString()) ? Visibility.Visible : Visibility.Collapsed;
			sp.Tag = visibility;

			string headerText = Common.GetXmlValue(sp.ToolTip).ToString();
            // The header of the week-wide stat filter maps to the Today category, so its
            // visibility is recorded under Today.
            if (headerText == processEps.StatFilterThisWeek)
                headerText = processEps.CategoryHeaders[Categories.Today];

			// Only headers that match a known category update CategoryVisibility; no Refresh is
			// run here.
			if (processEps.CategoryHeaders.ContainsValue(headerText))
			{
				var cat = processEps.CategoryHeaders.First(kvp => kvp.Value == headerText);
				processEps.CategoryVisibility[cat.Key] = visibility;
			}

		}

		private void lblShowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			TextBlock show = (TextBlock)sender;
			string filter = Common.GetXmlValue(show.Tag).ToString();
			// Clicking the already filtered show returns to the date view.
			if (processEps.ShowFilterString == filter)
			{
				ShowDate();
			}
			else
			{
				ShowNotDate();
				processEps.ShowFilterString = filter;
				processEps.IsShowFilter = true;
			}
			Refresh();
		}

		private void lblShowTitle_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				TextBlock show = (TextBlock)sender;
				string dir = Common.GetXmlValue(show.Tag).ToString();
				System.Diagnostics.Process.Start(DIR_LOC + dir);
			}
			catch (Exception ex)
			{
				Common.DisplayException(ex);
			}
		}

		private void lblSeasonEpisode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			TextBlock show = (TextBlock)sender;
			string url = Common.GetXmlValue(show.Tag).ToString();
			System.Diagnostics.Process.Start(url);
		}

		private void lblSeasonEpisode_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The pairs are applied in order, so " & " is replaced before "&". "A & B" therefore
			// becomes "A B" rather than "A   B".
			string[,] replaceOldNew = new string[,] {
				{ @" (The)", ""},
				{ @"'s", ""},
				{ @":", ""},
				{ @" & ", " "},
				{ @"&", " "},
				{ @"(", " "},
				{ @")", " "},
				{ @",", " "},
				{ @" SP", ""}
			};

			TextBlock episodeNumber = (TextBlock)sender;
			// Example: the tooltip "Show (The): Name/alt #2" followed by a second line. Keeping
			// the first line, then the text before "/" and before " #", gives "Show (The): Name".
			// The replacements turn this into "Show Name".
			string season_episode = Common.GetXmlValue(episodeNumber.ToolTip).ToString();
			season_episode = season_episode.Split(new[] { "\r\n" }, StringSplitOptions.None)[0]; // Keep first line
			season_episode = season_episode.Split(new[] { "/" }, StringSplitOptions.None)[0]; // Remove /'s
			season_episode = season_episode.Split(new[] { " #" }, StringSplitOptions.None)[0]; // Remove # and space
			// The array holds 18 strings, so Length / 2 gives its 9 rows.
			for (int i = 0; i < (replaceOldNew.Length / 2); i++)
				season_episode = season_episode.Replace(replaceOldNew[i, 0], replaceOldNew[i, 1]);

			try
			{
				// The copied text is "!s " followed by the cleaned title. Clipboard errors are
				// shown to the user rather than thrown.
				Clipboard.SetText(string.Format("!s {0}", season_episode));
			}
			catch (Exception ex)
			{
				Common.DisplayException(ex);
			}
		}

		#endregion

	}
}
