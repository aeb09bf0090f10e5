/*
 * Defines the schedule statistics and the season and show model they count. Each Statistic holds a
 * query lambda that reads the static AllEpisodes or WeeksEpisodes only when Episodes or Count is
 * read, so those sources must be assigned before any statistic is evaluated, though this can
 * happen before or after InitialiseStats. InitialiseStats fills the static Stats map with
 * top-level statistics, some with SubStatistics that narrow the parent's filter. TVSeason reads
 * through to its TVShow for Url and Status when it has none of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TV_Schedule.AppCode.Enums;

namespace TV_Schedule.AppCode.Serialised
{
    public class Statistic
    {
        /// <summary>
        /// Only the setter is public, so the episodes are read solely through the stored lambdas;
        /// Total flattens every list in this map.
        /// </summary>
        public static Dictionary<long, List<TVEpisode>> AllEpisodes { private get; set; }
        public static IEnumerable<TVEpisode> WeeksEpisodes { private get; set; }

        /// <summary>
        /// Null until InitialiseStats runs; each call replaces the map rather than adding to it.
        /// </summary>
        public static Dictionary<Statistics, Statistic> Stats = null;

        public string Name { get; private set; }
        public string Title { get; private set; }
        public string StatFormat { get; private set; }
        public StatGroups StatGroup { get; private set; }
        public bool CountDistinctItemsOnly { get; private set; }
        public bool AlwaysShow { get; private set; }
        public bool AutoFilter { get; private set; }
        private Func<IEnumerable<TVEpisode>> Algorithm { get; set; }
        public IEnumerable<TVEpisode> Episodes
        {
            // Runs the query again on each read, so results follow the current contents of
            // WeeksEpisodes or AllEpisodes.
            get { return Algorithm.Invoke(); }
        }
        public int Count 
        {
            get 
            {
                // Counts by season FullTitle. With distinct counting, three episodes of one season
                // give 1 instead of 3, and two seasons of one show with no SubTitle share a title
                // and so count once.
                IEnumerable<string> eps = Algorithm.Invoke().Select(ep => ep.TvSeason.FullTitle);
                if (CountDistinctItemsOnly)
                    eps = eps.Distinct();
                return eps.Count();
            }
        }
        public List<Statistic> SubStatistics { get; private set; }

        /// <summary>
        /// Every status maps to the Statuses group; the lookup in InitialiseStats throws
        /// KeyNotFoundException for any status that has no entry here.
        /// </summary>
        private static Dictionary<Statuses, StatGroups> StatusGroups = new Dictionary<Statuses, StatGroups>()
        {
            {Statuses.Current, StatGroups.Statuses},
            {Statuses.Occasional, StatGroups.Statuses},
            {Statuses.Later, StatGroups.Statuses},
            {Statuses.OnHold, StatGroups.Statuses},
            {Statuses.Cancelled, StatGroups.Statuses},
        };

        public Statistic(string name, string title, string statFormat, StatGroups statGroup, Func<IEnumerable<TVEpisode>> algorithm)
        {
            Name = name;
            Title = title;
            StatFormat = statFormat;
            StatGroup = statGroup;
            Algorithm = algorithm;
            // Defaults that InitialiseStats overrides only for Total.
            CountDistinctItemsOnly = false;
            AlwaysShow = false;
            AutoFilter = true;

            SubStatistics = new List<Statistic>();
        }

        public static void InitialiseStats()
        {
            // The Add calls below throw ArgumentException on a repeated key, so each Statistics
            // value can be added at most once per call.
            Stats = new Dictionary<Statistics, Statistic>();

            // TOTAL
            var tot = new Statistic("Total", "Total", "{0}", StatGroups.Total, () => AllEpisodes.SelectMany(kvp => kvp.Value));
            // Total counts distinct seasons across all episodes rather than episodes, is always
            // shown, and has AutoFilter switched off.
            tot.CountDistinctItemsOnly = true;
            tot.AlwaysShow = true;
            tot.AutoFilter = false;
            Stats.Add(Statistics.Total, tot);

            // ALL
            var all = new Statistic("All", "Everything this Week", "{0}/{1}/{2}", StatGroups.Week, () => WeeksEpisodes);

            // Sub-statistics narrow their parent: Airing drops Break entries, and Airing Regular
            // also keeps only seasons marked as regular series.
            var allAir = new Statistic("AllAiring", "Airing", "{0}", StatGroups.Week, () => WeeksEpisodes.Where(ep => ep.Type != EpInternalTypes.Break));
            var allReg = new Statistic("AllRegular", "Airing Regular Series", "{0}", StatGroups.Week, () => WeeksEpisodes.Where(ep => (ep.Type != EpInternalTypes.Break && ep.TvSeason.IsRegularSeries)));

            all.SubStatistics.Add(allAir);
            all.SubStatistics.Add(allReg);
            Stats.Add(Statistics.All, all);

            // STATUSES
            foreach (Statuses status in Enum.GetValues(typeof(Statuses)))
            {
                // Every Statuses value has a case, so desc would stay empty only for a status that
                // has no case here.
                string desc = "";
                switch (status)
                {
                    case Statuses.Current:
                        desc = "Watch"; break;
                    case Statuses.Occasional:
                        desc = "Occasionally Watch"; break;
                    case Statuses.Later:
                        desc = "Watch Later"; break;
                    case Statuses.OnHold:
                        desc = "On-Hold"; break;
                    case Statuses.Cancelled:
                        desc = "Cancelled"; break;
                }

                string name = status.ToString();
                // Each lambda captures this iteration's status, because foreach gives a fresh
                // variable on each pass. The parent excludes specials, and its Showing child also
                // drops Break entries.
                var st = new Statistic(name, desc + " (excludes Specials)", "{1}/{0}", StatusGroups[status], () => WeeksEpisodes.Where(ep => ep.TvSeason.Status == status && !ep.IsSpecial));
                var sta = new Statistic(name + "Showing", "Showing", "{0}", StatusGroups[status], () => WeeksEpisodes.Where(ep => (ep.TvSeason.Status == status && !ep.IsSpecial && ep.Type != EpInternalTypes.Break)));

                st.SubStatistics.Add(sta);
                // Enum.Parse maps, for example, "OnHold" to Statistics.OnHold, and throws
                // ArgumentException if Statistics lacks that name.
                Stats.Add((Statistics)Enum.Parse(typeof(Statistics), name), st);
            }

            // BREAK-RETURNS
            var stBC = new Statistic("Breaking", "Breaking", "{0}", StatGroups.BreakReturn, () => WeeksEpisodes.Where(ep => ep.TypeExternalFirst == EpExternalTypes.BreakAfter));
            Stats.Add(Statistics.Breaking, stBC);

            // Breaks uses the internal Break type, unlike Breaking and Returning, which test
            // TypeExternalFirst for BreakAfter and BreakBefore. Return TBD further keeps only
            // breaks with IsReturnTBD set.
            var stB = new Statistic("Breaks", "On Break", "{0} ({1})", StatGroups.BreakReturn, () => WeeksEpisodes.Where(ep => ep.Type == EpInternalTypes.Break));
            var stBT = new Statistic("ReturnTBD", "Return TBD", "{0}", StatGroups.BreakReturn, () => WeeksEpisodes.Where(ep => (ep.Type == EpInternalTypes.Break && ep.IsReturnTBD)));
            stB.SubStatistics.Add(stBT);
            Stats.Add(Statistics.Breaks, stB);

            var stR = new Statistic("Returning", "Returning", "{0}", StatGroups.BreakReturn, () => WeeksEpisodes.Where(ep => ep.TypeExternalFirst == EpExternalTypes.BreakBefore));
            Stats.Add(Statistics.Returning, stR);

            // START-END
            var stST = new Statistic("Starting", "Starting", "{0} ({1})", StatGroups.StartEnd, () => WeeksEpisodes.Where(ep => (ep.Type != EpInternalTypes.Break && !ep.IsSpecial && ep.EpisodeNumber == 1)));
            // A non-special, non-break entry with EpisodeNumber 1 counts as Starting. New also
            // needs Season 1, so a season whose number did not parse never counts as New.
            var stSTN = new Statistic("New", "New", "{0}", StatGroups.StartEnd, () => WeeksEpisodes.Where(ep => (ep.Type != EpInternalTypes.Break && !ep.IsSpecial && ep.EpisodeNumber == 1 && ep.TvSeason.Season == 1)));
            stST.SubStatistics.Add(stSTN);
            Stats.Add(Statistics.Starting, stST);
            var stE = new Statistic("Ending", "Ending", "{0} ({1})", StatGroups.StartEnd, () => WeeksEpisodes.Where(ep => ep.IsEnd));
            // Finishing narrows Ending to seasons flagged with IsFinalSeason.
            var stEF = new Statistic("Finishing", "Finishing", "{0}", StatGroups.StartEnd, () => WeeksEpisodes.Where(ep => (ep.IsEnd && ep.TvSeason.IsFinalSeason)));
            stE.SubStatistics.Add(stEF);
            Stats.Add(Statistics.Ending, stE);

            // Specials has no sub-statistics and takes every episode with IsSpecial set, break
            // entries included.
            Stats.Add(Statistics.Specials, new Statistic("Specials", "Specials (excludes Extra episodes)", "{0}", StatGroups.Specials, () => WeeksEpisodes.Where(ep => ep.IsSpecial)));
        }
    }


    /// <summary>
    /// A season of a TVShow whose Url and Status fall back to the show's values when left unset.
    /// </summary>
    public class TVSeason
    {
        private string _url;
        private Statuses? _status;

        public TVShow Show { get; private set; }
        public List<TVEpisode> TvEpisodes { get; set; }
        public string SubTitle { get; set; }
        /// <summary>
        /// For example, Title "Alpha" with SubTitle "Part 2" gives "Alpha Part 2", while a null or
        /// empty SubTitle gives just "Alpha".
        /// </summary>
        public string FullTitle { get { return Show.Title + (string.IsNullOrEmpty(SubTitle) ? "" : " " + SubTitle); } }
        public string Url { get { return string.IsNullOrEmpty(_url) ? Show.Url : _url; } private set { _url = value; } }
        /// <summary>
        /// A null stored status means inherit Show.Status, so the getter reads through to the show
        /// and follows later changes to it.
        /// </summary>
        public Statuses? Status { get { return _status.HasValue ? _status.Value : Show.Status; } private set { _status = value; } }
        public bool IsByEpisode { get; private set; }
        public bool IsRegularSeries { get; private set; }
        public string SeasonString { get; private set; }
        public int? Season { get; private set; }
        public bool IsFinalSeason { get; private set; }
        public int? EpisodesNum { get; private set; }

        public TVSeason(TVShow show, string subTitle, string url, Statuses? status, bool isByEpisode, bool isRegularSeries, string seasonString, bool isFinalSeason, string episodesString)
        {
            Show = show;
            TvEpisodes = new List<TVEpisode>();
            SubTitle = subTitle;
            Url = url;
            Status = status;
            IsFinalSeason = isFinalSeason;
            IsByEpisode = isByEpisode;
            IsRegularSeries = isRegularSeries;
            SeasonString = seasonString;
            // SeasonString is kept as given, and Season is set only when the string parses as an
            // integer: "2" gives 2, while null, empty or "2a" give null.
            int s = 0;
            if (int.TryParse(seasonString, out s))
                Season = s;
            else
                Season = null;
            // The episode count string follows the same rule and is not stored itself.
            int e = 0;
            if (int.TryParse(episodesString, out e))
                EpisodesNum = e;
            else
                EpisodesNum = null;
        }

        public override string ToString()
        {
            // For example, "Alpha Part 2: season 2 (10 episodes) - Current (url)", with the season
            // and episode parts left out when they did not parse.
            return string.Format("{0}{1}{2} - {3} ({4})", FullTitle, (Season.HasValue ? ": season " + Season.Value : ""), (EpisodesNum.HasValue ? " (" + EpisodesNum.Value + " episodes)" : ""), Status, (string.IsNullOrEmpty(Url) ? Show.Url : Url));
        }
    }

    public class TVShow
    {
        public List<TVSeason> TvSeasons { get; set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public string Url { get; set; }
        public Statuses Status { get; set; }

        public TVShow(string title, string description, string url, Statuses status)
        {
            // Seasons start empty, and the TVSeason constructor does not add itself here, so
            // callers must add each season to this list.
            TvSeasons = new List<TVSeason>();
            Title = title;
            Description = description;
            Url = url;
            Status = status;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} ({2})", Title, Status, Url);
        }
    }
}
