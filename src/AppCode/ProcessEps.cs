/*
 * Turns a map of TV episodes keyed by date ticks into an XML description of one schedule view,
 * checked against a DTD. Assigning Date derives the weekday, the week, month and season windows
 * and a 28-day radar end, and the filters read these. Refresh picks a starting episode list from
 * the mode flags, then GetTvXml passes it to CreateCategory once per category. There the type
 * tables, ApplyCustomFiltersToCategoryEps and Sort decide which episodes appear and in what order.
 * Each episode becomes a Show element whose status, info and tooltip text come from the Get, Add
 * and Display helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using TV_Schedule.AppCode.Enums;
using TV_Schedule.AppCode.Serialised;
using TV_Schedule.Helper;

namespace TV_Schedule.AppCode
{
    /// <summary>
    /// One instance carries the selected Date and the mode flags from one refresh to the next.
    /// Callers must set both before calling Refresh, because every branch in Refresh and
    /// CreateCategory reads them.
    /// </summary>
    public class ProcessEps
    {
        /// <summary>
        /// Episodes numbered 1 to 4 get the "New" status in GetEpisodeStatusXml, unless an earlier
        /// rule there already matched. A null episode number never qualifies, because a lifted
        /// comparison with null is false.
        /// </summary>
        private const int EPISODE_STATUS_NEW_TILL = 4;
        public const int DATE_RADAR_WEEKS = 4;
        /// <summary>
        /// This is 28 days. It serves as the Soon look-ahead through DateRadarEnd, and as the lead
        /// time at which GetSeasonEnd switches to the next season's end.
        /// </summary>
        public const int DATE_RADAR_DAYS = DATE_RADAR_WEEKS * 7;
        /// <summary>
        /// The two arrays are read in parallel by index: season i runs from SeasonStartMonths[i] to
        /// SeasonEndMonths[i]. That gives March to May, June to August, September to November and
        /// December to February.
        /// </summary>
        public static int[] SeasonStartMonths = new[] { 3, 6, 9, 12 };
        public static int[] SeasonEndMonths = new[] { 5, 8, 11, 2 };

        public XDocument TV { get; set; }
        public DateTime DateRadarEnd { get; set; }
        /// <summary>
        /// Written as a side effect of GetSeasonStart each time Date is assigned.
        /// </summary>
        public Seasons Season { get; set; }
        public DateTime SeasonWindowStart { get; set; }
        public DateTime SeasonWindowEnd { get; set; }
        public DateTime MonthWindowStart { get; set; }
        public DateTime MonthWindowEnd { get; set; }
        public DateTime DateWeekStart { get; set; }
        public DateTime DateWeekEnd { get; set; }
        /// <summary>
        /// A copy of Date.Ticks. It is the split point between earlier and current-or-later
        /// episodes in ShowAllEps and in the Future and Past categories.
        /// </summary>
        public long Ticks { get; set; }
        public ShowDays Day { get; set; }
        /// <summary>
        /// Set by ShowFilteredStatEps only when the filter name parses, and read by Sort in stat
        /// filter mode.
        /// </summary>
        public Serialised.Statistic Stat { get; set; }
        /// <summary>
        /// Holds the value Date had before the latest assignment; the first assignment stores the
        /// field's initial value of today.
        /// </summary>
        public DateTime? DatePrev { get; set; }
        public DateTime Date
        {
            get { return _date; }
            // Each assignment recomputes every derived window in a fixed order. Day must be set
            // before DateWeekStart. GetSeasonStart must run before GetSeasonEnd, because
            // GetSeasonEnd reads the Season and SeasonWindowStart values that GetSeasonStart
            // writes.
            set
            {
                DatePrev = Date;
                _date = value;
                Day = Common.GetShowDay(Date);
                DateRadarEnd = Date.AddDays(DATE_RADAR_DAYS);
                SeasonWindowStart = GetSeasonStart();
                SeasonWindowEnd = GetSeasonEnd();
                MonthWindowStart = new DateTime(Date.Year, Date.Month, 1);
                // Takes the last day of Date's month and moves it one month on, so the month
                // window reaches into the next month. AddMonths clamps to the target month's
                // length, so the 31st of January becomes the last day of February.
                MonthWindowEnd = new DateTime(Date.Year, Date.Month, DateTime.DaysInMonth(Date.Year, Date.Month)).AddMonths(1);
                // Subtracts the numeric value of Day, so the week start depends on how ShowDays is
                // numbered. DateWeekEnd is one tick short of seven days later, so the inclusive
                // comparisons in Refresh cover exactly seven days.
                DateWeekStart = Date.AddDays(-(int)Day);
                DateWeekEnd = DateWeekStart.AddDays(7).AddTicks(-1);
                Ticks = Date.Ticks;
            }
        }
        /// <summary>
        /// Empty in every filter or listing mode, which leaves the TV element's Date attribute
        /// blank there.
        /// </summary>
        public string DateString => IsDate ? DisplayDate(Date) : "";
        public string DayString
        {
            get
            {
                // The checks run in priority order. The stat filter label, with its
                // Monday-to-Sunday range from StartOfWeek and DisplayWeek, is used only when no
                // listing flag is also set.
                if (IsDate)
                    return Day.ToString();
                else if (ShowAll)
                    return "All";
                else if (NoDate)
                    return "No Day";
                else if (WrongDate)
                    return "Possibly Wrong Date";
                else if (!string.IsNullOrEmpty(StatFilterString))
                    return $"{StatFilterString}: {DisplayWeek(StartOfWeek(Date))}";
                else if (!string.IsNullOrEmpty(ShowFilterString))
                    return ShowFilterString;
                else
                    return "";
            }
        }
        /// <summary>
        /// Header text that CreateCategory uses in place of "Today" while a stat filter is active.
        /// </summary>
        public string StatFilterThisWeek = "Week";
        public string StatFilterString { get; set; }
        public string ShowFilterString { get; set; }
        public bool IsStatFilter { get; set; }
        public bool IsShowFilter { get; set; }
        public bool ShowAll { get; set; }
        public bool NoDate { get; set; }
        public bool WrongDate { get; set; }
        /// <summary>
        /// True only in the plain single-day view. IsDatable also admits the stat filter, which
        /// still uses the date-based category layout.
        /// </summary>
        public bool IsDate => !IsStatFilter && !IsShowFilter && !ShowAll && !NoDate && !WrongDate;
        public bool IsDatable => !IsShowFilter && !ShowAll && !NoDate && !WrongDate;
        private DateTime _date = DateTime.Today;

        public Dictionary<Categories, string> CategoryHeaders = new Dictionary<Categories, string>
        {
            { Categories.Today, "Today" },
            { Categories.Special, "Special" },
            { Categories.Break, "Break" },
            { Categories.Soon, "Soon" },
            { Categories.Later, "Later" },
            { Categories.Past, "Aired" },
            { Categories.Future, "To Air" }
        };
        /// <summary>
        /// Episode types routed into each category while IsDatable is true. Past and Future list no
        /// types, so they only get episodes in the listing modes handled by the switch in
        /// CreateCategory. Special and Open each appear in two categories, but each category
        /// filters its own list.
        /// </summary>
        public Dictionary<Categories, EpInternalTypes[]> CategoryEpisodeTypes = new Dictionary<Categories, EpInternalTypes[]>
        {
            { Categories.Today, new[] { EpInternalTypes.Open, EpInternalTypes.Date, EpInternalTypes.Filler } },
            { Categories.Special, new[] { EpInternalTypes.Extra, EpInternalTypes.Special } },
            { Categories.Break, new[] { EpInternalTypes.Break } },
            { Categories.Soon, new[] { EpInternalTypes.Season, EpInternalTypes.Month, EpInternalTypes.Special, EpInternalTypes.Open } },
            { Categories.Later, new[] { EpInternalTypes.Tba, EpInternalTypes.Season, EpInternalTypes.Month } },
            { Categories.Past, new EpInternalTypes[] {} },
            { Categories.Future, new EpInternalTypes[] {} },
        };
        /// <summary>
        /// Written as the Visibility attribute of every Category element, whatever its content;
        /// Later is collapsed by default.
        /// </summary>
        public Dictionary<Categories, Visibility> CategoryVisibility = new Dictionary<Categories, Visibility>
        {
            { Categories.Today, Visibility.Visible },
            { Categories.Special, Visibility.Visible },
            { Categories.Break, Visibility.Visible },
            { Categories.Soon, Visibility.Visible },
            { Categories.Later, Visibility.Collapsed },
            { Categories.Past, Visibility.Visible },
            { Categories.Future, Visibility.Visible },
        };
        /// <summary>
        /// Header visibility for a category that ends up empty in a datable view. Only Today keeps
        /// its header, so an empty day still shows a "Today" heading.
        /// </summary>
        public Dictionary<Categories, Visibility> EmptyCategoryVisibility = new Dictionary<Categories, Visibility>
        {
            { Categories.Today, Visibility.Visible },
            { Categories.Special, Visibility.Collapsed },
            { Categories.Break, Visibility.Collapsed },
            { Categories.Soon, Visibility.Collapsed },
            { Categories.Later, Visibility.Collapsed },
            { Categories.Past, Visibility.Collapsed },
            { Categories.Future, Visibility.Collapsed },
        };

        /// <summary>
        /// Publishes the episode map to the static Statistic members, picks the starting list for
        /// the active mode, builds the document and validates it before returning it.
        /// </summary>
        internal XDocument Refresh(Dictionary<long, List<TVEpisode>> episodes)
        {
            // These are static members, so they are shared with the Statistic type and with any
            // other ProcessEps instance.
            Serialised.Statistic.AllEpisodes = episodes;
            // This is a deferred LINQ query. It is evaluated whenever it is enumerated, and its
            // lambda reads DateWeekStart and DateWeekEnd at that moment, not when Refresh ran.
            Serialised.Statistic.WeeksEpisodes = episodes.Where(kvp => kvp.Key >= DateWeekStart.Ticks && kvp.Key <= DateWeekEnd.Ticks)
                                                         .SelectMany(kvp => kvp.Value)
                                                         .Where(ep => ep.TypeExternal != EpExternalTypes.Season &&
                                                                      ep.TypeExternal != EpExternalTypes.Month &&
                                                                      ep.TypeExternal != EpExternalTypes.Skip);
            var eps = new List<TVEpisode>();

            // The flags are tested in this order: a stat filter beats a show filter, which beats
            // ShowAll. Only when none is set is the list taken from the single key for Date.
            if (IsStatFilter)
                ShowFilteredStatEps(episodes, ref eps);
            else if (IsShowFilter)
                ShowFilteredShowEps(episodes, ref eps);
            else if (ShowAll)
                ShowAllEps(episodes, ref eps);
            else
                GetDaysEpisodes(episodes, ref eps, Date);

            var tv = GetTvXml(episodes, eps);
            // A DTD violation throws here. In that case no document is returned and TV.xml is not
            // rewritten.
            ValidateXml(tv);

            return tv;
        }

        /// <summary>
        /// If StatFilterString is not a Statistics name, Stat keeps its previous value and eps
        /// stays empty. If the statistic has AutoFilter off, Stat is updated but no episodes are
        /// added.
        /// </summary>
        private void ShowFilteredStatEps(Dictionary<long, List<TVEpisode>> episodes, ref List<TVEpisode> eps)
        {
            if (Enum.TryParse(StatFilterString, out Statistics stat))
            {
                Stat = Serialised.Statistic.Stats[stat];
                if (Stat.AutoFilter)
                    eps.AddRange(Stat.Episodes);
            }
        }
        /// <summary>
        /// Matches the show title exactly and case-sensitively across every date key, so all
        /// seasons of that show are included.
        /// </summary>
        private void ShowFilteredShowEps(Dictionary<long, List<TVEpisode>> episodes, ref List<TVEpisode> eps) =>
            eps.AddRange(episodes.SelectMany(kvp => kvp.Value).Where(ep => ep.TvSeason.Show.Title == ShowFilterString));
        /// <summary>
        /// Picks one episode per FullTitle: the first at or after the current Ticks, else the last
        /// with the TBD key, else the last earlier one. Every episode is either before Ticks or
        /// not, so each title always yields an episode. "First" and "last" follow the enumeration
        /// order of the dictionary and its lists.
        /// </summary>
        private void ShowAllEps(Dictionary<long, List<TVEpisode>> episodes, ref List<TVEpisode> eps)
        {
            var epis = episodes.SelectMany(kvp => kvp.Value);
            foreach (var showTitle in epis.Select(ep => ep.TvSeason.FullTitle).Distinct())
            {
                var e1 = epis.Where(ep => ep.TvSeason.FullTitle == showTitle);
                var e2 = e1.FirstOrDefault(epB => epB.Ticks >= Ticks) ??
                         e1.LastOrDefault(epB => epB.Ticks == Common.DATE_TBD_KEY) ??
                         e1.LastOrDefault(epB => epB.Ticks < Ticks);
                eps.Add(e2);
            }
        }

        /// <summary>
        /// Re-reads the serialised document through a reader that validates against the DTD. No
        /// validation handler is attached, so a violation raises an exception and the save below
        /// only happens for a valid document.
        /// </summary>
        private void ValidateXml(XDocument tv)
        {
            XmlTextReader xmlReader = null;
            XmlReader reader = null;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Parse;
                settings.ValidationType = ValidationType.DTD;
                // The text round-trip is needed because the document type and its DTD are only
                // resolved and checked while parsing, not on the in-memory XDocument.
                xmlReader = new XmlTextReader(new System.IO.StringReader(tv.ToString()));
                reader = XmlReader.Create(xmlReader, settings);
                XDocument.Load(reader);
                // A relative path, so the file is written to the process's current working
                // directory.
                tv.Save("TV.xml");
            }
            finally
            {
                xmlReader.Close();
                reader.Close();
            }
        }
        /// <summary>
        /// Copies the XDocument into an XmlDocument through the XDocument's reader, for consumers
        /// that need the older DOM type.
        /// </summary>
        internal XmlDocument BindXml(XDocument tv)
        {
            var xnodes = new XmlDocument();
            xnodes.Load(tv.CreateReader());
            return xnodes;
        }
        /// <summary>
        /// The eps argument is the list shared by all seven calls from GetTvXml. Reassignments
        /// through ref inside this method only change this call's own parameter, so one category's
        /// replacement never reaches the next category.
        /// </summary>
        private XElement CreateCategory(Dictionary<long, List<TVEpisode>> allEpisodes, List<TVEpisode> eps, Categories category)
        {
            // header
            var header = CategoryHeaders[category];
            // The header is matched by its text, so this swap only applies to the Today category.
            if (IsStatFilter && header == CategoryHeaders[Categories.Today])
                header = StatFilterThisWeek;
            // episode filtering
            var types = CategoryEpisodeTypes[category];
            // For Soon and Later in plain date view, eps may be swapped for a freshly computed
            // list before the type filter runs.
            ApplyCustomFiltersToCategoryEps(allEpisodes, ref eps, category);
            var epis = new List<TVEpisode>();
            if (IsDatable)
            {
                // In stat filter mode the Soon category is left empty. The other categories still
                // take their types from CategoryEpisodeTypes.
                if (IsDate || category != Categories.Soon)
                    foreach (var epType in types)
                        epis.AddRange(eps.FindAll(ep => ep.Type == epType));
            }
            else // filter/show
                switch (category)
                {
                    // In listing modes only Future and Past are filled. Every other category stays
                    // empty, and because IsDatable is false its header is collapsed.
                    case Categories.Future:
                        // Takes dated episodes of type Open, sorts them by date and groups them
                        // per show. Within a show, each one after the first is kept when it falls
                        // less than six months after the previous one. Example: Open dates in
                        // January, March and December keep March (before July) but not December
                        // (after September).
                        if (WrongDate)
                            epis.AddRange(allEpisodes.SelectMany(kvp => kvp.Value).Where(x => x.TypeExternalFirst == EpExternalTypes.Open && x.Date.HasValue)
                                                  .OrderBy(x => x.Date).GroupBy(x => x.TvSeason.Show).Select(x => x.ToList())
                                                  .SelectMany(xList => xList.Where((y, yIdx) => yIdx > 0 && y.Date.Value < xList[yIdx - 1].Date.Value.AddMonths(6))));
                        // Adds the episodes stored under the key that Common.GetEpisodeKey gives
                        // for no date, plus every episode whose external type is Season or Month.
                        if (NoDate)
                        {
                            GetDaysEpisodes(allEpisodes, ref epis);
                            epis.AddRange(allEpisodes.SelectMany(kvp => kvp.Value).Where(ep => ep.TypeExternal == EpExternalTypes.Season || ep.TypeExternal == EpExternalTypes.Month));
                        }
                        // With ShowAll, non-final episodes always go to Future, and final ones go
                        // there only if they are not before Ticks. Past takes the remaining final
                        // episodes, so each picked episode lands in exactly one of the two
                        // categories.
                        if (ShowAll)
                        {
                            epis.AddRange(eps.FindAll(ep => !ep.IsEnd ||
                                                            (ep.IsEnd && !(ep.Ticks < Ticks))));
                        }
                        else if (IsShowFilter)
                        {
                            // Under a show filter, breaks and skips are hidden. The rest split at
                            // Ticks: current and later go to Future, earlier go to Past.
                            epis.AddRange(eps.FindAll(ep => ep.Type != EpInternalTypes.Break &&
                                                            ep.Type != EpInternalTypes.Skip &&
                                                            !(ep.Ticks < Ticks)));
                        }
                        break;
                    case Categories.Past:
                        if (ShowAll)
                        {
                            epis.AddRange(eps.FindAll(ep => ep.IsEnd &&
                                                            ep.Ticks < Ticks));
                        }
                        else if (IsShowFilter)
                        {
                            epis.AddRange(eps.FindAll(ep => ep.Type != EpInternalTypes.Break &&
                                                            ep.Type != EpInternalTypes.Skip &&
                                                            ep.Ticks < Ticks));
                        }
                        break;
                }
            // Sort returns a deferred ordering. It is enumerated once for Count and again by the
            // loop below.
            var visibleEps = Sort(epis, category);
            // A non-empty category always shows its header. An empty one uses
            // EmptyCategoryVisibility in datable views and is collapsed otherwise.
            Visibility headerVisibility = visibleEps.Count() > 0 ? Visibility.Visible :
                                          IsDatable              ? EmptyCategoryVisibility[category] :
                                                                   Visibility.Collapsed;

            // visibility 
            var visibility = CategoryVisibility[category];
            // xml element

            var category_xml = GetCategoryXml(category, header, visibleEps.Count(), headerVisibility, visibility);
            foreach (TVEpisode episode in visibleEps)
            {
                var showXml = GetShowXml(category, episode, allEpisodes);
                category_xml.Add(showXml);
            }
            return category_xml;
        }
        /// <summary>
        /// Only acts on Soon and Later, and only in plain date view; in every other case eps is
        /// left as passed in.
        /// </summary>
        private void ApplyCustomFiltersToCategoryEps(Dictionary<long, List<TVEpisode>> episodes, ref List<TVEpisode> eps, Categories category)
        {
            switch (category)
            {
                case Categories.Soon:
                    if (IsDate)
                    {
                        var extraEps = new List<TVEpisode>();
                        // Covers the next 28 days: keys strictly after Date up to DateRadarEnd,
                        // minus the Season and Month types, which come from their own windows
                        // below. The Month-type query has no lower bound, so Month episodes keyed
                        // in earlier months are included too.
                        extraEps.AddRange(episodes.Where(kvp => kvp.Key > Date.Ticks && kvp.Key <= DateRadarEnd.Ticks).SelectMany(kvp => kvp.Value)
                                                  .Where(ep => ep.Type != EpInternalTypes.Season && ep.Type != EpInternalTypes.Month));
                        // season eps
                        extraEps.AddRange(episodes.Where(kvp => kvp.Key >= SeasonWindowStart.Ticks && kvp.Key <= SeasonWindowEnd.Ticks).SelectMany(kvp => kvp.Value)
                                                  .Where(ep => ep.Type == EpInternalTypes.Season));
                        // month eps
                        extraEps.AddRange(episodes.Where(kvp => kvp.Key <= MonthWindowEnd.Ticks).SelectMany(kvp => kvp.Value)
                                                  .Where(ep => ep.Type == EpInternalTypes.Month));

                        // ReplaceEps keeps only episodes on Date's weekday, so a Monday view lists
                        // only Monday episodes in the Soon window.
                        ReplaceEps(ref eps, extraEps);
                    }
                    break;
                case Categories.Later:
                    var allLaterEps = new List<TVEpisode>();
                    // Later collects Season episodes keyed outside the current season window and
                    // Month episodes keyed after MonthWindowEnd. ReplaceEps again limits them to
                    // Date's weekday.
                    if (IsDate)
                    {
                        // season eps
                        allLaterEps.AddRange(episodes.Where(kvp => kvp.Key < SeasonWindowStart.Ticks || kvp.Key > SeasonWindowEnd.Ticks).SelectMany(kvp => kvp.Value)
                                                     .Where(ep => ep.Type == EpInternalTypes.Season));
                        // month eps
                        allLaterEps.AddRange(episodes.Where(kvp => kvp.Key > MonthWindowEnd.Ticks).SelectMany(kvp => kvp.Value)
                                                     .Where(ep => ep.Type == EpInternalTypes.Month));
                        ReplaceEps(ref eps, allLaterEps);
                    }
                    break;
            }
        }
        /// <summary>
        /// Builds a new list instead of clearing the old one, so the caller's original list object
        /// is untouched. The weekday filter also drops episodes that have no Day.
        /// </summary>
        void ReplaceEps(ref List<TVEpisode> eps, IEnumerable<TVEpisode> extraEps)
        {
            if (IsDate)
                extraEps = extraEps.Where(ep => ep.Day.HasValue && ep.Day.Value == Day);
            eps = new List<TVEpisode>();
            eps.AddRange(extraEps);
        }
        /// <summary>
        /// In auto-filtered stat mode and ShowAll, the order follows the main window's last stat
        /// click: by title only, or by date then title. A show filter lists Past newest first and
        /// other categories oldest first. Otherwise the order is title, season, then date. Null
        /// dates sort before any date.
        /// </summary>
        IOrderedEnumerable<TVEpisode> Sort(List<TVEpisode> epis, Categories category)
        {
            IOrderedEnumerable<TVEpisode> epis2 = null;
            if ((IsStatFilter && Stat.AutoFilter) || ShowAll)
            {
                if (MainWindow.Instance.IsStatFilterLeftClick != null)
                    epis2 = MainWindow.Instance.IsStatFilterLeftClick.Value ? epis.OrderBy(ep => ep.TvSeason.FullTitle) :
                                                                              epis.OrderBy(ep => ep.Date).ThenBy(ep => ep.TvSeason.FullTitle);
            }
            else if (IsShowFilter)
            {
                if (category == Categories.Past)
                    epis2 = epis.OrderByDescending(ep => ep.Date);
                else
                    epis2 = epis.OrderBy(ep => ep.Date);
            }
            else
                epis2 = epis.OrderBy(ep => ep.TvSeason.FullTitle).ThenBy(ep => ep.TvSeason.Season).ThenBy(ep => ep.Date);
            return epis2;
        }

        /// <summary>
        /// All seven CreateCategory calls receive the same eps list. They run in the order written,
        /// which is also the element order in the output, with Future before Past.
        /// </summary>
        private XDocument GetTvXml(Dictionary<long, List<TVEpisode>> episodes, List<TVEpisode> eps)
        {
            // The document type names TV.dtd, and ValidateXml checks the finished document against
            // it.
            var tv = new XDocument(
                    new XDocumentType("TV", null, "TV.dtd", null),
                    new XElement("TV",
                        new XAttribute("Day", DayString),
                        new XAttribute(nameof(Date), DateString),
                        CreateStats(episodes),
                        CreateCategory(episodes, eps, Categories.Today),
                        CreateCategory(episodes, eps, Categories.Special),
                        CreateCategory(episodes, eps, Categories.Break),
                        CreateCategory(episodes, eps, Categories.Soon),
                        CreateCategory(episodes, eps, Categories.Later),
                        CreateCategory(episodes, eps, Categories.Future),
                        CreateCategory(episodes, eps, Categories.Past)
                    )
                );
            return tv;
        }
        /// <summary>
        /// Enum values are written by name, for example Visible or Collapsed.
        /// </summary>
        private XElement GetCategoryXml(Categories category, string header, int count, Visibility headerVisibility, Visibility visibility)
        {
            var xnode = new XElement("Category",
                            new XAttribute("Name", category),
                            new XAttribute("Header", header),
                            new XAttribute("Count", count),
                            new XAttribute("HeaderVisi", headerVisibility),
                            new XAttribute("Visibility", visibility)
                        );
            return xnode;
        }

        /// <summary>
        /// Statistics not marked AlwaysShow are left out in the ShowAll, NoDate and WrongDate
        /// modes.
        /// </summary>
        private XElement CreateStats(Dictionary<long, List<TVEpisode>> episodes)
        {
            // stats
            var stats = new XElement("Stats");
            foreach (var stat in Serialised.Statistic.Stats.Select(kvp => kvp.Value))
                // skip some filters when not in radar
                if (stat.AlwaysShow || (!ShowAll && !NoDate && !WrongDate))
                {
                    // Marks the statistic whose name equals the active stat filter string.
                    var isSelected = (StatFilterString == stat.Name);
                    int j = 0, k = 0;
                    // Slot 0 holds the statistic's own count and title, and slots 1 onward hold
                    // its sub-statistics in order. StatFormat's placeholders {0}, {1} and so on
                    // pick from these slots. Example: format "{0} ({1})" with Count 5 and one
                    // sub-statistic of Count 2 gives the text "5 (2)"; the titles fill the Title
                    // attribute the same way.
                    int countSubstatNumbers = stat.SubStatistics.Count + 1;
                    String[] substatNumbers = new String[countSubstatNumbers], substatTitles = new String[countSubstatNumbers];
                    substatNumbers[j++] = stat.Count.ToString();
                    substatTitles[k++] = stat.Title;
                    foreach (var substats in stat.SubStatistics.Select(s => s.Count))
                        substatNumbers[j++] = substats.ToString();
                    foreach (var substatTitle in stat.SubStatistics.Select(s => s.Title))
                        substatTitles[k++] = substatTitle;
                    var xstat = new XElement("Stat",
                                    new XAttribute("Name", stat.Name),
                                    new XAttribute("Title", string.Format(stat.StatFormat, substatTitles)),
                                    new XAttribute("Group", stat.StatGroup),
                                    new XAttribute("Selected", isSelected ? "Yes" : "No"),
                                    string.Format(stat.StatFormat, substatNumbers)
                                    );
                    stats.Add(xstat);
                }
            return stats;
        }
        /// <summary>
        /// Builds one Show element per listed episode. The season's own URL takes precedence over
        /// the show's. GetEpisodeInfoXml may return null, which XElement ignores, so EpisodeInfo is
        /// absent when there is nothing to say.
        /// </summary>
        private XElement GetShowXml(Categories category, TVEpisode episode, Dictionary<long, List<TVEpisode>> allEpisodes)
        {
            var season = episode.TvSeason;
            var tvShow = episode.TvSeason.Show;

            var tvShowXml = new XElement("Show",
                                    GetShowTitleXml(episode),
                                    GetEpisodeTitleXml(episode),
                                    new XAttribute(nameof(Serialised.TVSeason.Status), season.Status),
                                    new XElement("Website", !string.IsNullOrEmpty(season.Url) ?
                                                             season.Url :
                                                             tvShow.Url),
                                    GetSeasonStatusXml(season),
                                    GetEpisodeStatusXml(episode.Type , episode.TypeExternalFirst, episode.TypeExternal, episode.IsEnd, episode.EpisodeNumber, episode.IsSpecial),
                                    GetEpisodeInfoXml(category, episode),
                                    GetSeasonEpisodeXml(season.SeasonString, episode.EpisodeString, episode.BingeReleased, episode.HasEpNum, episode.IsSpecial),
                                    GetToolTipXml(episode, allEpisodes)
                               );
            return tvShowXml;
        }

        private XElement GetShowTitleXml(TVEpisode episode)
        {
            return new XElement("ShowTitle",
                            new XAttribute("ShowName", episode.TvSeason.Show.Title),
                            episode.TvSeason.FullTitle);
        }
        private XElement GetEpisodeTitleXml(TVEpisode episode)
        {
            // The colon prefix lets the title follow the show title directly; an episode with no
            // title gets an empty element.
            var title = ""; if (!string.IsNullOrEmpty(episode.Title)) title = ": " + episode.Title;
            return new XElement("EpisodeTitle", title);
        }
        public XElement GetSeasonStatusXml(TVSeason tvSeason)
        {
            // status
            var seasonStatus = "Mid";
            // A final season beats season "1", so a one-season show marked final reads End.
            if (tvSeason.IsFinalSeason) seasonStatus = "End";
            else if (tvSeason.SeasonString == "1") seasonStatus = "New";
            return new XElement("SeasonStatus", new XAttribute("Status", seasonStatus));
        }
        public XElement GetEpisodeStatusXml(EpInternalTypes type, EpExternalTypes? typeExFirst, EpExternalTypes? typeEx, bool isEnd, int? episode, bool IsSpecial)
        {
            // status
            var epStatus = "Mid";
            // The first matching rule sets the status in this order of precedence, and isEnd then
            // overrides all of them. Example: a regular episode 3 is New, episode 5 is Mid, and a
            // filler numbered 2 is Fill.
            if (type == EpInternalTypes.Filler) epStatus = "Fill";
            else if (typeExFirst == EpExternalTypes.BreakAfter) epStatus = "Pausing";
            else if (typeEx == EpExternalTypes.BreakAfter) epStatus = "Paused";
            else if (typeExFirst == EpExternalTypes.BreakBefore) epStatus = "Play";
            else if (type == EpInternalTypes.Break) epStatus = "Break";
            else if (IsSpecial) epStatus = "Special";
            else if (episode <= EPISODE_STATUS_NEW_TILL) epStatus = "New";
            if (isEnd) epStatus = "End";
            return new XElement("EpisodeStatus", new XAttribute("Status", epStatus));
        }
        /// <summary>
        /// Collects lines in a fixed order: binge release, airing line, category-specific start or
        /// move text, move and return text, then the episode's Info. The lines are joined with
        /// CRLF.
        /// </summary>
        public XElement GetEpisodeInfoXml(Categories category, TVEpisode episode)
        {
            // date
            var infos = new List<string>();
            AddBingeRelease(episode, infos);
            AddAiringEpisodes(category, episode, infos);
            switch (category)
            {
                case Categories.Today:
                    // Today only notes a move when a MovedDate additional date exists, and it
                    // shows that date's day.
                    if (episode.IsMove)
                    {
                        var movedDate = GetAdditionalDate(episode, AdditionalDateTypes.MovedDate);
                        if (movedDate != null) infos.Add("Moved from " + movedDate.Day.Value);
                    }
                    break;
                case Categories.Soon:
                case Categories.Later:
                    // Soon and Later get a start line. Examples are "Starting on" with a d MMM
                    // yyyy date, "Starting Next Week", "Starting in" with a season or month, or
                    // "TBA"; specials say "Showing" instead.
                    var startPre = episode.IsSpecial ? "Showing" : "Starting";
                    var startInfoDateFormatted = "";
                    var startDate = episode.Date.HasValue ? DisplayDate(episode.Date.Value, out startInfoDateFormatted) : "";
                    switch (episode.Type)
                    {
                        case EpInternalTypes.Tba:
                            startPre = "TBA"; startInfoDateFormatted = startDate = "";
                            break;
                        case EpInternalTypes.Season:
                            startInfoDateFormatted = " in ";
                            startDate = DisplaySeason(episode);
                            break;
                        case EpInternalTypes.Month:
                            startInfoDateFormatted = " in ";
                            startDate = DisplayMonth(episode);
                            break;
                        case EpInternalTypes.Open:
                            break;
                        case EpInternalTypes.Extra:
                            break;
                        case EpInternalTypes.Special:
                            break;
                    }
                    infos.Add(string.IsNullOrEmpty(startPre) ? "" : startPre + startInfoDateFormatted + startDate);
                    break;
            }
            // When both a move date and a return date exist, they are merged into one line and the
            // separate move and return lines are skipped.
            var isMovingOn = AddMovingOnReturnDate(episode, infos);
            if (!isMovingOn)
            {
                AddMovingDate(episode, infos);
                AddReturnDate(episode, infos);
            }
            // extra info from file
            if (!string.IsNullOrEmpty(episode.Info))
                infos.Add(episode.Info);
            // create xml
            string info = null;
            // The first entry gets no leading separator because info starts null. An episode with
            // no lines produces no element at all.
            foreach (var s in infos)
                info += (string.IsNullOrEmpty(info) ? "" : "\r\n") + s;
            return !string.IsNullOrEmpty(info) ? new XElement("EpisodeInfo", info) : null;
        }
        /// <summary>
        /// Produces "Moves to &lt;day&gt; when it returns on &lt;date&gt;". The short and
        /// lower-case parts are written into a throwaway list, so only the combined line reaches
        /// infos.
        /// </summary>
        private bool AddMovingOnReturnDate(TVEpisode episode, List<string> infos)
        {
            // moves on and returns same day
            var movingDate = GetAdditionalDate(episode, AdditionalDateTypes.MovesDate);
            var returnDate = GetAdditionalDate(episode, AdditionalDateTypes.ReturnDate);
            if (movingDate != null && returnDate != null)
            {
                var movingDateOn = new List<string>();
                var moving = AddMovingDate(episode, movingDateOn, true);
                var returning = AddReturnDate(episode, movingDateOn, true);
                infos.Add(string.Format("{0} when it {1}", moving, returning));
                return true;
            }
            else
                return false;
        }
        private string AddMovingDate(TVEpisode episode, List<string> infos, bool isShort = false)
        {
            // multiple values
            var movingDate = GetAdditionalDate(episode, AdditionalDateTypes.MovesDate);
            if (movingDate != null)
            {
                var isOnInfoFormatted = "";
                var movingDateFormatted = DisplayDate(movingDate.Date, out isOnInfoFormatted);
                // The day is concatenated directly, so a null day adds nothing; isShort drops the
                // date part.
                var info = "Moves to " + movingDate.Day +
                            (isShort ? "" : isOnInfoFormatted + movingDateFormatted);
                infos.Add(info);
                return info;
            }
            else
                return null;
        }
        private string AddReturnDate(TVEpisode episode, List<string> infos, bool isLower = false)
        {
            // multiple values
            var returnDateInfo = "";
            var isOnDateInfoFormatted = "";
            var returnDateFormatted = "";
            var returnsPre = "Returns";
            if (isLower) returnsPre = returnsPre.ToLower();
            // An explicit return date comes first. Otherwise a break, or an episode whose first
            // external type is BreakAfter, gets "Returns (TBD)". Anything else adds nothing and
            // returns null.
            var returnDate = GetAdditionalDate(episode, AdditionalDateTypes.ReturnDate);
            if (returnDate != null)
            {
                returnDateFormatted = DisplayDate(returnDate.Date, out isOnDateInfoFormatted);
                returnDateInfo = $"{returnsPre}{isOnDateInfoFormatted}{returnDateFormatted}";
            }
            else if (episode.Type == EpInternalTypes.Break || episode.TypeExternalFirst == EpExternalTypes.BreakAfter)
                returnDateInfo = $"{returnsPre} (TBD)";
            if (!string.IsNullOrEmpty(returnDateInfo))
            {
                infos.Add(returnDateInfo);
                return returnDateInfo;
            }
            else
                return null;
        }
        private void AddAiringEpisodes(Categories category, TVEpisode episode, List<string> infos)
        {
            var seasonAndNum = "";
            var dateFormatted = "";
            var isOnInfoFormatted = "";
            var numbering = "";

            // Adds an airing line only for Past, Future or a stat filter, where episodes from many
            // dates appear together.
            if (category == Categories.Past || category == Categories.Future || IsStatFilter)
            {
                dateFormatted = episode.Day.HasValue ? episode.Day.Value.ToString() : "";
                // Seasoned episodes read "In <season> (<day>)", dated ones "<day> <date text>",
                // and undated ones "<day> (TBD)". Trim removes the spaces left by a missing day.
                if (episode.Season.HasValue)
                {
                    seasonAndNum = "In " + DisplaySeason(episode) +
                                      (!string.IsNullOrEmpty(dateFormatted) ? " (" + dateFormatted + ")" : "");
                }
                else if (episode.Date.HasValue)
                {
                    isOnInfoFormatted = DisplayEpDate(episode);
                    seasonAndNum = (numbering + dateFormatted + " " + isOnInfoFormatted).Trim();
                }
                else
                    seasonAndNum = (dateFormatted + " (TBD)").Trim();
            }
            if (!string.IsNullOrEmpty(seasonAndNum))
                infos.Add(seasonAndNum);
        }
        private void AddBingeRelease(TVEpisode episode, List<string> infos)
        {
            // multiple values
            if (!string.IsNullOrEmpty(episode.BingeReleased))
                infos.Add(string.Format("Season {0}: Episodes {1}", episode.TvSeason.SeasonString, episode.BingeReleased));
        }
        private AdditionalDate GetAdditionalDate(TVEpisode episode, AdditionalDateTypes dateType)
        {
            // Returns the first additional date of the given type, or null when there is none;
            // callers test for that null.
            return episode.AdditionalDates.FirstOrDefault(ad => ad.DateType == dateType);
        }
        /// <summary>
        /// A binge range replaces the episode number, in parentheses. A special without its own
        /// number becomes "SP", which also overrides the binge text. The dot is added only when the
        /// season string is an integer: season "3" and episode "7" give "3.7", while a non-numeric
        /// season string is joined without a dot.
        /// </summary>
        public XElement GetSeasonEpisodeXml(string seasonString, string episodeNumber, string binge, bool hasEpNum, bool isSpecial)
        {
            // episode number
            if (!string.IsNullOrEmpty(binge))
                episodeNumber = $"({binge})";
            if (isSpecial && !hasEpNum)
                episodeNumber = "SP";
            int seasonNum = 0;
            var dot = int.TryParse(seasonString, out seasonNum) ? "." : "";
            return new XElement("EpisodeNumber", seasonString + dot + episodeNumber);
        }

        /// <summary>
        /// Whole tooltip is a single xml value
        /// </summary>
        private object GetToolTipXml(TVEpisode episode, Dictionary<long, List<TVEpisode>> allEpisodes)
        {
            // The tooltip has three lines plus extras. The first holds the title, the episode
            // number or date, the '#' parts, and the episode title or subtitle. Next come the
            // description and URL. Last is the season text with the episode count, followed by
            // break ranges and other seasons.
            var episodeCount = GetEpisodeCount(episode);
            var bigBreaks = GetBigBreaks(episode);
            var otherSeries = GetOtherSeasons(episode, allEpisodes);
            // Non-seasoned specials use the bare show title instead of the season's full title.
            var showTitle = episode.IsNonSeasonedSpecial ? episode.TvSeason.Show.Title : episode.TvSeason.FullTitle;
            // Text after the first '#' in the title is moved behind the episode number. Example:
            // "Show # Part" gives "Show", and " # Part" after the number.
            var hasOut = showTitle.Contains("#");
            var splits = showTitle.Split('#');
            var tooltip = string.Format("{0}:{1}{2}{3}{4}\r\n{5}{6}\r\n{7} {8}{9}{10}",
                splits[0].Trim(),
                GetEpisodeEpNumOrDate(episode),
                hasOut ? " #" + string.Join("#", splits, 1, splits.Count() - 1) : "",
                string.IsNullOrEmpty(episode.Title) ? "" : " " + episode.Title,
                episode.IsNonSeasonedSpecial ? string.IsNullOrEmpty(episode.TvSeason.SubTitle) ? "" : " #" + episode.TvSeason.SubTitle : "",
                string.IsNullOrEmpty(episode.TvSeason.Show.Description) ? "" : episode.TvSeason.Show.Description + "\r\n",
                string.IsNullOrEmpty(episode.TvSeason.Url) ? episode.TvSeason.Show.Url : episode.TvSeason.Url,
                GetShowSeasonText(episode.TvSeason),
                episode.TvSeason.Season.HasValue ? episodeCount : "episode "+episode.EpisodeString,
                bigBreaks,
                otherSeries);
            return new XElement("ToolTip", tooltip);
        }

        /// <summary>
        /// By-episode seasons show the episode string, specials show nothing, and others show the
        /// date. A null date yields null, which string.Format renders as empty.
        /// </summary>
        private static string GetEpisodeEpNumOrDate(TVEpisode episode)
        {
            return episode.TvSeason.IsByEpisode ? $" {episode.EpisodeString}" :
                   episode.IsSpecial ? "" : episode.Date?.ToString(" d/MMM/yyyy");
        }
        /// <summary>
        /// The end text comes from the last episode marked IsEnd. The count uses EpisodesNum when
        /// it is set, otherwise the end episode's number marked "roughly". Example: EpisodesNum 10
        /// with a specified end gives "ends &lt;date&gt; (10 episodes)". With neither a count nor
        /// an end date, the last episode's number plus "+" is shown.
        /// </summary>
        private string GetEpisodeCount(TVEpisode episode)
        {
            var lastEpisode = episode.TvSeason.TvEpisodes.LastOrDefault(ep => ep.IsEnd == true);
            var hasEndDate = (lastEpisode != null && lastEpisode.Date.HasValue);
            var endInfoDate = hasEndDate ? "ends " + DisplayDate(lastEpisode.Date.Value) : "end date: unknown";
            // The second operand already requires hasEndDate, so this only fires when an end date
            // exists but IsEndSpecified is false.
            if ((!hasEndDate || !lastEpisode.IsEndSpecified) && hasEndDate) endInfoDate = "roughly " + endInfoDate;
            var epNum = episode.TvSeason.EpisodesNum;
            bool hasEpisodesNum = epNum.HasValue;
            string toolep;
            if (hasEpisodesNum || hasEndDate)
            {
                var epCount = (hasEpisodesNum ? epNum.Value.ToString() : lastEpisode.EpisodeString) + " episodes";
                if (!hasEpisodesNum) epCount = "roughly " + epCount;
                toolep = $"{endInfoDate} ({epCount})";
            }
            else
            {
                var lastEp = episode.TvSeason.TvEpisodes.LastOrDefault();
                toolep = (lastEp.EpisodeNumber.HasValue ? lastEp.EpisodeNumber.Value + "+" : "total episodes: unknown");
            }
            return toolep;
        }
        /// <summary>
        /// Pairs the i-th BreakAfter episode with the i-th BreakBefore episode by position. Each
        /// range runs from a week after the pause to a week before the resumption; an unmatched
        /// pause shows only its start. Both kinds of episode are read through Date.Value.
        /// </summary>
        private string GetBigBreaks(TVEpisode episode)
        {
            var toolBreaks = "";
            var breaksAfter = episode.TvSeason.TvEpisodes.Where(ep => ep.TypeExternalFirst == EpExternalTypes.BreakAfter).ToArray();
            var breaksBefore = episode.TvSeason.TvEpisodes.Where(ep => ep.TypeExternalFirst == EpExternalTypes.BreakBefore).ToArray();
            for (int i = 0; i < breaksAfter.Count(); i++)
            {
                var br0 = breaksAfter[i];
                var br1 = (i < breaksBefore.Count() ? breaksBefore[i] : null);
                toolBreaks += "\r\n" + DisplayDate(br0.Date.Value.AddDays(7)) + (br1 != null ? " to " + DisplayDate(br1.Date.Value.AddDays(-7)) : "");
            }
            if (!string.IsNullOrEmpty(toolBreaks)) toolBreaks = "\r\nBIG BREAKS" + toolBreaks;
            return toolBreaks;
        }
        /// <summary>
        /// Lists each of the show's other seasons, ordered by full title and season number. The
        /// title is left out when it matches the current season's. Each entry shows the first
        /// episode's number, title and start.
        /// </summary>
        private string GetOtherSeasons(TVEpisode episode, Dictionary<long, List<TVEpisode>> allEpisodes)
        {
            var toolseasons = "";
            foreach (var season in episode.TvSeason.Show.TvSeasons.OrderBy(s => s.FullTitle).ThenBy(s => s.Season))
                if (season != episode.TvSeason)
                {
                    var first = season.TvEpisodes.FirstOrDefault();
                    toolseasons += string.Format("\r\n{0}{1} #{2}",
                        season.FullTitle == episode.TvSeason.FullTitle ? "" : season.FullTitle + " ",
                        GetShowSeasonText(season),
                        first == null ? "" : $"{first.EpisodeString}" +
                                             $"{(string.IsNullOrEmpty(first.Title) ? "" : $" ({first.Title})")}" +
                                             $": from {DisplayEpDate(first)}");
                }
            if (!string.IsNullOrEmpty(toolseasons)) toolseasons = "\r\nOTHER SEASONS" + toolseasons;
            return toolseasons;
        }
        private string GetShowSeasonText(TVSeason tvSeason) => tvSeason.Season.HasValue ? $"Season {tvSeason.SeasonString}:" : "Series";
        /// <summary>
        /// Season- and Month-typed episodes show their period instead of a date, and undated
        /// episodes show "unknown date".
        /// </summary>
        private string DisplayEpDate(TVEpisode ep)
        {
            if (ep.TypeExternal == EpExternalTypes.Season)
                return DisplaySeason(ep);
            else if (ep.TypeExternal == EpExternalTypes.Month)
                return DisplayMonth(ep);
            else if (ep.Date.HasValue)
                return DisplayDate(ep);
            else
                return DisplayNoDate(ep);
        }
        private string DisplaySeason(TVEpisode ep)
        {
            return (ep.Season.HasValue ? ep.Season.Value.ToString() : "") + " " + (ep.Year.HasValue ? ep.Year.Value.ToString() : "");
        }
        private string DisplayMonth(TVEpisode ep)
        {
            // Casts the month number to the Months enum. Only Month-typed episodes produce text;
            // others get an empty string.
            return ep.TypeExternal == EpExternalTypes.Month ? ((Months)ep.Date.Value.Month).ToString() + " " + ep.Year.Value.ToString() : "";
        }
        private string DisplayDate(TVEpisode ep)
        {
            return DisplayDate(ep.Date.Value);
        }
        private string DisplayNoDate(TVEpisode ep)
        {
            return ep.Date.HasValue ? "" : "unknown date";
        }
        private string DisplayDate(DateTime date)
        {
            string s = null;
            return DisplayDate(date, out s);
        }
        /// <summary>
        /// In plain date view only, a date exactly seven days after Date is shown as "Next Week".
        /// infoOn is then " ", and " on " otherwise, so callers can write "Returns Next Week" or
        /// "Returns on" followed by the date.
        /// </summary>
        private string DisplayDate(DateTime date, out string infoOn)
        {
            if (IsDate && Date.AddDays(7) == date) //next week
            {
                infoOn = " ";
                return "Next Week";
            }
            else
            {
                infoOn = " on ";
                return date.ToString("d MMM yyyy");
            }
        }
        private string DisplayDateMonth(DateTime date)
        {
            return date.ToString("d MMM");
        }
        /// <summary>
        /// A seven-day range label, from the start day to six days later.
        /// </summary>
        private string DisplayWeek(DateTime date)
        {
            return DisplayDateMonth(date) + "-" + DisplayDateMonth(date.AddDays(6));
        }
        /// <summary>
        /// Uses a Monday-based week: Sunday's DayOfWeek 0 gives a diff of 6, and Wednesday's 3
        /// gives 2.
        /// </summary>
        private DateTime StartOfWeek(DateTime date)
        {
            int diff = ((int)date.DayOfWeek - 1 + 7) % 7;
            return date.AddDays(-diff);
        }
        /// <summary>
        /// Takes episodes from the exact matching key only. When date is null, the key is whatever
        /// Common.GetEpisodeKey returns for null.
        /// </summary>
        private void GetDaysEpisodes(Dictionary<long, List<TVEpisode>> episodes, ref List<TVEpisode> eps, DateTime? date = null)
        {
            var key = Common.GetEpisodeKey(date);
            var dateEps = episodes.Where(kvp => kvp.Key == key).SelectMany(kvp => kvp.Value);
            eps.AddRange(dateEps);
        }
        /// <summary>
        /// Scans SeasonStartMonths from the end for the latest start month not after Date's month.
        /// January and February match none, so they fall back to the December season of the
        /// previous year. Example: July gives June at index 1, and February gives December of the
        /// year before at index 3.
        /// </summary>
        private DateTime GetSeasonStart()
        {
            var startMonth = Date.Month;
            var startYear = Date.Year;
            var isSeasonFound = false;
            int i;
            for (i = SeasonStartMonths.Count() - 1; i >= 0; i--)
            {
                int value = SeasonStartMonths[i];
                if (value <= startMonth)
                {
                    startMonth = value;
                    isSeasonFound = true;
                    break;
                }
            }
            if (!isSeasonFound)
            {
                i = SeasonStartMonths.Count() - 1;
                startMonth = SeasonStartMonths[i];
                startYear--;
            }
            // The array index found above is cast directly to Seasons.
            Season = (Seasons)i;
            return new DateTime(startYear, startMonth, 1);
        }
        /// <summary>
        /// The season end is normally the last day of the month before the next season starts.
        /// Within 28 days of that end, it jumps to the following season's end taken from
        /// SeasonEndMonths. Example: in July the end is 31 August, but from 3 August onward it
        /// becomes 30 November.
        /// </summary>
        private DateTime GetSeasonEnd()
        {
            // The year comes from the season start, not from Date. So a February date in the
            // December season ends in February of Date's own year.
            var endYear = SeasonWindowStart.Year;
            var endMonth = Date.Month;
            var index = (int)Season;
            if (index == SeasonStartMonths.Count() - 1)
            {
                endYear++;
                endMonth = SeasonStartMonths[0];
            }
            else
                endMonth = SeasonStartMonths[index + 1];
            // The end month is the month before the next season starts, so a season starting in
            // June ends in August.
            endMonth--;
            var endDate = new DateTime(endYear, endMonth, DateTime.DaysInMonth(endYear, endMonth));
            if (Date >= endDate.AddDays(-DATE_RADAR_DAYS)) // 28 days release range
            {
                index++;
                // From the December season, the index wraps to 0 (May), and the year was already
                // advanced above. Moving into index 3 (February) advances the year here instead.
                if (index >= SeasonEndMonths.Length) index = 0;
                else if (index >= SeasonEndMonths.Length - 1) endYear++;
                endMonth = SeasonEndMonths[index];
                return new DateTime(endYear, endMonth, DateTime.DaysInMonth(endYear, endMonth));
            }
            else
                return endDate;
        }
    }
}
