/*
 * Reads a DTD-validated TV schedule XML document and expands each season's sparse dated entries
 * into concrete episodes, gathered in a dictionary keyed by date. ProcessEpisodes walks every
 * TVShow and TVSeason element. For each season it first builds a raw, date-ordered list from the
 * child elements, adding an entry for the original slot whenever an entry moves.
 * ComputeNonWeeklyEpisodes then pulls the one-off types out of that shared list, and
 * ComputeWeeklyEpisodes fills weekly slots between the remaining entries. Both passes store
 * results through AddEpisodeToShow, which writes to the date map and, for most types, to the
 * season's own list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using TV_Schedule.AppCode.Enums;
using TV_Schedule.AppCode.Serialised;
using TV_Schedule.Exceptions;
using TV_Schedule.Helper;

namespace TV_Schedule.AppCode
{
    /// <summary>
    /// Holds no instance state. All working data lives in locals and in the dictionary passed by
    /// ref, so one instance can process several documents in turn.
    /// </summary>
    public class PreProcessEps
    {
        /// <summary>
        /// Compile-time switch for PrintEpisodeDebugInfo; while it is false, that method prints
        /// nothing.
        /// </summary>
        private const bool DEBUG_SHOWS_MODE = false;

        /// <summary>
        /// Static, so it is computed once, from the day the type is first used. The last raw entry
        /// of a season is projected weekly until this date unless an end is reached first. Example:
        /// first use on 10 March gives 10 March two years later.
        /// </summary>
        public static DateTime DATE_COMPUTE_EPISODES_TILL = DateTime.Today.AddYears(YEARS_TO_COMPUTE_EPISODE_FOR);

        /// <summary>
        /// Fallback season length for seasons that have a Season number but no Episodes count; a
        /// generated episode numbered 26 then ends the season.
        /// </summary>
        private const int MAX_EPISODES_PER_SEASONED_SHOW = 26;
        private const int YEARS_TO_COMPUTE_EPISODE_FOR = 2;

        public PreProcessEps()
        {
        }

        /// <summary>
        /// Returns the parsed document with line info kept on its nodes. It returns null only if
        /// XmlReader.Create fails, and then the exception propagates anyway.
        /// </summary>
        public XDocument LoadAndValidateTvScheduleXml(string tvScheduleLoc)
        {
            XDocument _schedule = null;
            XmlReader xmlReader = null;

            try
            {
                XmlReaderSettings xmlSettings = new XmlReaderSettings();

                // Parse must be enabled for DTD validation to run. With no validation handler
                // attached, a DTD violation throws while loading, so a returned document has
                // passed validation.
                xmlSettings.DtdProcessing = DtdProcessing.Parse;
                xmlSettings.ValidationType = ValidationType.DTD;

                xmlReader = XmlReader.Create(tvScheduleLoc, xmlSettings);

                _schedule = XDocument.Load(xmlReader, LoadOptions.SetLineInfo);
            }
            finally
            {
                // Closing in finally releases the file even when validation throws. The null check
                // covers XmlReader.Create itself failing.
                if (xmlReader != null) xmlReader.Close();
            }

            return _schedule;
        }

        /// <summary>
        /// Controls a large chunk of the conversion process
        /// </summary>
        /// <param name="_schedule">The schedule XML document</param>
        public void ProcessEpisodes(XDocument _schedule, ref Dictionary<long, List<TVEpisode>> episodes)
        {
            // A fresh dictionary replaces whatever the caller passed, and ref lets the caller see
            // the new instance; earlier contents are discarded.
            episodes = new Dictionary<long, List<TVEpisode>>();

            foreach (XElement showE in _schedule.Root.Elements("TVShow"))
            {
                // Name is required: a show without it throws on .Value.
                string showTitle = showE.XPathSelectElement("Name").Value;
                XElement descE = showE.XPathSelectElement("Description");
                string descr = descE == null ? "" : descE.Value;
                string webLink = GetAttributeValue(showE, "", "Website");
                // A show must carry a parsable Status, since .Value on a null result throws
                // InvalidOperationException. Seasons, below, may omit it.
                Statuses status = GetShowStatus(showE).Value;

                TVShow show = new TVShow(showTitle, descr, webLink, status);

                foreach (XElement seasonE in showE.Elements("TVSeason"))
                {
                    string seasonTitle = GetAttributeValue(seasonE, "", "Title");
                    string seasonWebLink = GetAttributeValue(seasonE, "", "Website");
                    Statuses? seasonStatus = GetShowStatus(seasonE);
                    bool seasonIsEpisodedSeason = GetAttributeValue(seasonE, "", "ByEpisode") == "Yes";
                    // Regular only counts for seasons that are also ByEpisode.
                    bool seasonIsRegularSeries = seasonIsEpisodedSeason && GetAttributeValue(seasonE, "", "SeriesType") == "Regular";
                    string seasonNo = GetAttributeValue(seasonE, "", "Season");
                    bool seasonIsEnd = GetAttributeValue(seasonE, "", "End") == "Yes";
                    string seasonEpisodes = GetAttributeValue(seasonE, "", "Episodes");

                    TVSeason season = new TVSeason(show, seasonTitle, seasonWebLink, seasonStatus,
                        seasonIsEpisodedSeason, seasonIsRegularSeries, seasonNo, seasonIsEnd, seasonEpisodes);

                    // List of ordered episodes that only DateTimes are relevant to them, and no logic has been applied
                    List<TVEpisode> epsRaw = new List<TVEpisode>();

                    // Order matters here. The raw list must be complete and ordered first. The
                    // non-weekly pass must then remove one-off entries before the weekly pass
                    // consumes what remains.
                    AddSeasonEpisodesToList(epsRaw, showTitle, seasonE);

                    ComputeNonWeeklyEpisodes(show, season, epsRaw, ref episodes);
                    ComputeWeeklyEpisodes(show, season, epsRaw, ref episodes);

                    show.TvSeasons.Add(season);

                    // Non-weekly episodes are added before weekly ones, so the season list is out
                    // of date order until sorted here.
                    season.TvEpisodes = season.TvEpisodes.OrderBy(ep => ep.Date).ToList();

                    // Called once per season but prints every episode of the show, so earlier
                    // seasons are repeated.
                    PrintEpisodeDebugInfo(show, episodes);
                }

                show.TvSeasons = show.TvSeasons.OrderBy(s => s.FullTitle).ThenBy(s => s.Season).ToList();
            }
        }

        /// <summary>
        /// Turns every child element of a season into one raw entry carrying the running date. Move
        /// entries also add an entry for the slot the episode left.
        /// </summary>
        private void AddSeasonEpisodesToList(List<TVEpisode> episodes, string showTitle, XElement season)
        {
            // dateCurr is the running date shared by undated children; dateLast is the date before
            // it; dateELast is the previous element, reused for inserted move entries.
            DateTime? dateLast = null;
            DateTime? dateCurr = null;
            XElement dateELast = null;

            // Every child element is read as an entry, so each needs a Type that GetEpisodeType
            // can parse.
            foreach (XElement entity in season.Elements())
            {
                EpExternalTypes epType = GetEpisodeType(entity);
                string episodeMove = GetAttributeValue(entity, "", "Moves");
                bool isMove = !string.IsNullOrEmpty(episodeMove);
                string episodeString;
                int? episodeNumber;
                GetEpisode(entity, out episodeString, out episodeNumber);
                bool movesToNextWeek = episodeMove == "NextWeek";
                bool movesAfterBreak = episodeMove == "AfterBreak";

                // Only types after Month carry their own Date attribute; Tba, Season and Month
                // inherit the running date.
                if (epType > EpExternalTypes.Month)
                {
                    string date = GetAttributeValue(entity, "", "Date");
                    if (!string.IsNullOrEmpty(date))
                    {
                        dateLast = dateCurr;
                        // DateTime.Parse uses the current culture's date format.
                        dateCurr = DateTime.Parse(date);

                        // Equal dates pass, which is how several entries share one day; only a
                        // decrease is rejected.
                        if (dateLast != null && dateCurr != null && dateLast > dateCurr)
                        {
                            throw new Exception(string.Format("Dates are not ordered: {0} > {1} for {2}.",
                                                dateLast.Value.ToShortDateString(), dateCurr.Value.ToShortDateString(), showTitle));
                        }
                    }
                }

                // Runs before the entry itself is added, so the original-slot entry lands ahead of
                // it in the list.
                TryBeforeMoveEp(episodes, dateLast, dateCurr, dateELast, isMove, episodeString, ref episodeNumber, movesToNextWeek, movesAfterBreak);

                TVEpisode evalEp = new TVEpisode(null, null, entity, dateCurr, EpInternalTypes.Date, null, epType, episodeString, ref episodeNumber, isMove, false);
                episodes.Add(evalEp);

                // A Moves entry needs an earlier dated entry, because dateLast.Value is read here
                // and in TryBeforeMoveEp.
                if (isMove) evalEp.AdditionalDates.Add(new AdditionalDate(AdditionalDateTypes.MovedDate, dateLast.Value));

                dateELast = entity;
            }
        }

        /// <summary>
        /// For a Moves entry, works out the date the episode would have aired on the earlier
        /// weekday. It ensures the list ends with an entry on that date and links that entry to the
        /// new date.
        /// </summary>
        private void TryBeforeMoveEp(List<TVEpisode> dates, DateTime? dateLast, DateTime? dateCurr, XElement dateELast,
            bool isMove, string episodeString, ref int? episodeNumber, bool movesToNextWeek, bool movesAfterBreak)
        {
            if (isMove)
            {
                int daysMove = 0;
                int totalMove = 0;

                int epDayLast = (int)Common.GetShowDay(dateLast.Value);
                int epDay = (int)Common.GetShowDay(dateCurr.Value);
                // totalMove is the weekday gap from the current day back to the previous one. It
                // positions the Skip entry added below.
                totalMove = epDayLast - epDay;

                // Example with ShowDays values 2 for dateLast and 4 for dateCurr: without NextWeek
                // the offset is 0 and daysMove is -2. With NextWeek the offset is 7 and daysMove
                // is -9. With values 4 and 2 the offset is always 7, so daysMove is -5.
                int dayOffset = epDay > epDayLast ? (movesToNextWeek ? 7 : 0) : 7;
                daysMove = epDayLast - (epDay + dayOffset);

                DateTime dateLastMove = dateCurr.Value.AddDays(daysMove);

                TVEpisode epPrev = dates.LastOrDefault();
                // An entry already on that date is reused rather than duplicated. AfterBreak never
                // inserts one, so the MovesDate below then goes onto whatever entry is last.
                if ((epPrev == null || epPrev.Date != dateLastMove) && !movesAfterBreak)
                {
                    epPrev = new TVEpisode(null, null, dateELast, dateLastMove, EpInternalTypes.Date, null,
                            EpExternalTypes.Date, episodeString, ref episodeNumber, false, false);

                    dates.Add(epPrev);
                }

                // MovesDate on the original slot points forward to the new date. The caller adds
                // the matching MovedDate, pointing back, to the moved entry.
                if (dateCurr != null) epPrev.AdditionalDates.Add(new AdditionalDate(AdditionalDateTypes.MovesDate, dateCurr.Value));

                // NextWeek also leaves a Skip entry totalMove days from the current date, so the
                // vacated week slot is shown but not counted as a season episode, nor numbered.
                if (movesToNextWeek)
                    dates.Add(new TVEpisode(null, null, dateELast, dateCurr.Value.AddDays(totalMove),
                        EpInternalTypes.Skip, null, EpExternalTypes.Skip, episodeString,
                        ref episodeNumber, false, false)
                        );
            }
        }

        /// <summary>
        /// Handles one-off entries, those with types up to Plus. It converts them to internal types
        /// and stores each as a finished episode at its own date, without any weekly repetition.
        /// </summary>
        private void ComputeNonWeeklyEpisodes(TVShow show, TVSeason tvSeason,
            List<TVEpisode> episodesIn, ref Dictionary<long, List<TVEpisode>> episodes)
        {
            for (int currEpI = 0; currEpI < episodesIn.Count; )
            {
                TVEpisode episode = episodesIn[currEpI];

                // Types up to Plus are one-off dated entries: they are taken out
                // of the raw list and stored directly, so the weekly pass never sees them. The
                // index is not advanced after a removal because the next item shifts into this
                // slot.
                if (episode.TypeExternal > EpExternalTypes.Plus)
                {
                    ++currEpI;
                }
                else
                {
                    episodesIn.Remove(episode);
                    EpInternalTypes type = ConvertType(episode.TypeExternal);
                    int? episodeNumber = episode.EpisodeNumber;
                    TVEpisode tVEpisode = new TVEpisode(show, tvSeason, episode.EpisodeElement, episode.Date,
                        type, episode.TypeExternal, episode.TypeExternal, episode.EpisodeString,
                        ref episodeNumber,
                        episode.IsMove, true);

                    // Shares the date map with the weekly pass, so episodes of both kinds end up
                    // under the same date keys.
                    AddEpisodeToShow(tVEpisode, ref episodes, tvSeason);
                }
            }
        }

        /// <summary>
        /// Compute episodes with non-explicit dates for one season
        /// </summary>
        /// <param name="show">Show element to add Season and Episodes too</param>
        private void ComputeWeeklyEpisodes(TVShow show, TVSeason tvSeason,
            List<TVEpisode> epsRaw, ref Dictionary<long, List<TVEpisode>> episodes)
        {
            // Episode before, current and next
            TVEpisode epP = null, epC = null, epN = null;

            // Monitor move
            bool isMoveP = false, isMoveC = false;
            // Handle when a filler was right before/after
            bool isFillr = false;
            // Monitor "special" types to be halted or started
            bool isBreak = false;

            // The same variable is passed by ref to every episode built below, so any change a
            // constructor makes carries into the next one. An explicit Episode number on a raw
            // entry resets it.
            int? episodeLast = -1;
            // dayPrevOg keeps the weekly day that was in force before a Lone entry on another
            // weekday, so the run can return to it.
            string dayPrevOg = null;
            string dayLast = null;

            // What number the last episode of the season will be for this episode
            int? epMax = null;
            // A null epMax means only an End entry can close the season.
            if (tvSeason.EpisodesNum.HasValue) epMax = tvSeason.EpisodesNum.Value;
            else if (tvSeason.Season.HasValue) epMax = MAX_EPISODES_PER_SEASONED_SHOW;

            // Episodes generated during a break, waiting to learn the date the show returns.
            List<TVEpisode> fillerPairs = new List<TVEpisode>();
            // Carries the last effective type across raw entries; it is read as typePrev for the
            // next entry.
            EpExternalTypes typeLast = EpExternalTypes.Date;

            while (epsRaw.Count > 0)
            {
                epP = epC;
                epC = epsRaw[0];
                epsRaw.Remove(epC);
                epN = epsRaw.Count > 0 ? epsRaw[0] : null;

                if (epC.EpisodeNumber.HasValue) episodeLast = epC.EpisodeNumber.Value;

                // Tba days leave the weekly day unchanged.
                if (epC.Day.HasValue && epC.Day.Value != ShowDays.Tba)
                {
                    if (epC.TypeExternal == EpExternalTypes.Lone) dayPrevOg = dayLast;
                    dayLast = epC.Day.Value.ToString();
                }

                EpExternalTypes? typePrev = typeLast;
                EpExternalTypes? typeCurr = epC.TypeExternal;
                EpExternalTypes? typeFirst = epC.TypeExternal, typeRest = null;

                int incr = 1;
                bool isFirst = true;
                isMoveP = epC.IsMove;
                if (epN != null) isMoveC = epN.IsMove;

                // With no next entry, this loop has no bound of its own; it relies on the breaks
                // at the end of the body.
                for (DateTime currDate = epC.Date.Value; epN == null || currDate <= epN.Date.Value; currDate = currDate.AddDays(incr))
                {
                    // The date that belongs to the next entry is left for that entry to generate.
                    // When both entries share a date, one episode is still made here for the
                    // current entry.
                    if (epN != null && epN.Date.Value == currDate && epC.Date.Value != epN.Date.Value)
                    {
                        // Force current to last date together as the correct day is not yet reached and we have multiple episodes scheduled
                        continue;
                    }

                    if (incr != 7)
                    {
                        // A ShowDays name matches when it is a prefix of the DayOfWeek name. Once
                        // matched, the step becomes a week.
                        if (dayLast == null || currDate.DayOfWeek.ToString().StartsWith(dayLast)) incr = 7;
                        else
                        {
                            // typeCurr is cleared after the first generated episode, so this check
                            // only applies while searching for the season's first date.
                            if (typeCurr == EpExternalTypes.Open) throw new XmlXElementException(epC.EpisodeElement, string.Format("Season start date of '{0}' is a '{1}', but weekly episode day is '{2}'.",
                                currDate.ToShortDateString(), currDate.DayOfWeek, dayLast));

                            // Only a Lone entry may air on a day that is not the weekly day.
                            if (typeCurr != EpExternalTypes.Lone) continue;
                        }
                    }

                    SetSpecialTyping(epC.TypeExternal, typePrev, ref typeFirst, ref typeRest, episodeLast);
                    typeLast = typeFirst ?? typeRest ?? EpExternalTypes.Date;

                    isBreak = typeLast == EpExternalTypes.Break;
                    if (typeLast == EpExternalTypes.Extra)
                    {
                        // An Extra entry falling on a new date makes two episodes on that date: a
                        // Date one, then the Extra one.
                        if (epP != null && epP.Date.Value != epC.Date.Value) isFillr = true;
                    }

                    if (isFillr) typeLast = EpExternalTypes.Date;

                    // True when the next entry lies exactly one week on. It is used to hold the
                    // episode just before a Break entry as part of the break.
                    bool isNextMove = epN != null && currDate.AddDays(7) == epN.Date.Value;

                    TVEpisode tVEpisodeCompute;
                    while (true)
                    {
                        tVEpisodeCompute = new TVEpisode(show, tvSeason, epC.EpisodeElement, currDate,
                            ConvertType(typeLast), typeCurr, epC.TypeExternal, episodeLast.ToString(),
                            ref episodeLast, isMoveP, true);
                        // Plain Date entries in AdditionalDates are not copied; move and return
                        // links are.
                        tVEpisodeCompute.AdditionalDates.AddRange(epC.AdditionalDates.Where(ad => ad.DateType != AdditionalDateTypes.Date));

                        AddEpisodeToShow(tVEpisodeCompute, ref episodes, tvSeason);
                        typeCurr = null;
                        if (!isFillr)
                        {
                            break;
                        }
                        // Compute extra episode #2 from 1
                        typeLast = EpExternalTypes.Extra;
                        isFillr = false;
                    }

                    // Runs before the current episode can join the list. The first later
                    // non-break, non-Skip episode therefore becomes the ReturnDate of every held
                    // break episode.
                    if (!isBreak && fillerPairs.Count > 0 && typeLast != EpExternalTypes.Skip)
                    {
                        foreach (TVEpisode fillerPairEp in fillerPairs)
                            fillerPairEp.AdditionalDates.Add(new AdditionalDate(AdditionalDateTypes.ReturnDate, currDate));

                        fillerPairs = new List<TVEpisode>();
                    }

                    if (isBreak || (epN != null && epN.TypeExternal == EpExternalTypes.Break && isNextMove)
                        || (isFirst && epC.TypeExternal == EpExternalTypes.BreakAfter)
                        || (epC.TypeExternal == EpExternalTypes.Lone && typePrev.HasValue && typePrev.Value == EpExternalTypes.Break))
                    {
                        fillerPairs.Add(tVEpisodeCompute);
                    }

                    // Keep day of the original ended one when moving 
                    if (isFirst && epC.TypeExternal == EpExternalTypes.Lone
                        && dayLast != dayPrevOg && dayPrevOg != null)
                    {
                        dayLast = dayPrevOg;
                        dayPrevOg = null;
                        incr = 1;
                    }

                    // Reaching epMax does not end the season while in a break, so break slots
                    // never close it.
                    if ((epMax.HasValue && tVEpisodeCompute.EpisodeNumber.HasValue
                        && tVEpisodeCompute.EpisodeNumber.Value == epMax.Value && !isBreak)
                        || epC.TypeExternal == EpExternalTypes.End)
                        tVEpisodeCompute.IsEnd = true;

                    // A move flag applies only to the first episode generated from a raw entry.
                    if (isMoveP) isMoveP = false;

                    // When the next entry is a moved BreakBefore, the run switches to that entry's
                    // weekday and scans daily again.
                    if (isMoveC && epN != null && epN.TypeExternal == EpExternalTypes.BreakBefore)
                    {
                        dayLast = epN.Day.Value.ToString();
                        incr = 1;
                        isMoveC = false;
                    }

                    if (tVEpisodeCompute.IsEnd)
                    {
                        // Marks the end as explicit only for End entries; reaching epMax leaves it
                        // unset.
                        tVEpisodeCompute.IsEndSpecified = epC.TypeExternal == EpExternalTypes.End;
                        break;
                    }

                    if (epN == null && currDate > DATE_COMPUTE_EPISODES_TILL) break;

                    if (isFirst)
                    {
                        isFirst = false;
                        typeFirst = null;
                    }

                    // A Solo entry always yields exactly one episode.
                    if (epC.TypeExternal == EpExternalTypes.Solo) break;
                }
            }
        }

        /// <summary>
        /// Plus becomes Special, and Solo, Lone and End all become Date. Any other type must have a
        /// member of the same name in EpInternalTypes, or Enum.Parse throws.
        /// </summary>
        private EpInternalTypes ConvertType(EpExternalTypes epExternalType)
        {
            switch (epExternalType)
            {
                case EpExternalTypes.Plus: return EpInternalTypes.Special;
                case EpExternalTypes.Solo:
                case EpExternalTypes.Lone:
                case EpExternalTypes.End: return EpInternalTypes.Date;
                default: return (EpInternalTypes)Enum.Parse(typeof(EpInternalTypes), epExternalType.ToString());
            }
        }

        /// <summary>
        /// Obtain type(s) based no context
        /// </summary>
        private void SetSpecialTyping(EpExternalTypes epType, EpExternalTypes? typePrev,
            ref EpExternalTypes? typeFirst, ref EpExternalTypes? typeRest, int? episodes)
        {
            typeRest = null;
            if (typeFirst != null)
            {
                switch (typeFirst.Value)
                {
                    case EpExternalTypes.FillerStart: case EpExternalTypes.FillerStop:
                        typeRest = typeFirst = EpExternalTypes.Filler; break;

                    case EpExternalTypes.BreakAfter: case EpExternalTypes.BreakBefore: typeFirst = EpExternalTypes.Date; break;
                    // episodes here is the current episode number: a Solo numbered 1 becomes End,
                    // and any other becomes Lone.
                    case EpExternalTypes.Solo: typeFirst = episodes.HasValue && episodes.Value == 1 ? EpExternalTypes.End : EpExternalTypes.Lone; break;

                    case EpExternalTypes.Filler:
                    default: break;
                }
            }
            else
            {
                switch (epType)
                {
                    case EpExternalTypes.BreakAfter: typeRest = EpExternalTypes.Break; break;
                    // A Lone takes on the previous type so it fits an ongoing run, except after
                    // Open or a Skip slot; typePrev is always given by the caller.
                    case EpExternalTypes.Lone: typeRest = typePrev.Value; if (typeRest.Value == EpExternalTypes.Open || typeRest.Value == EpExternalTypes.Skip) typeRest = null; break;
                }
            }
        }

        /// <summary>
        /// Returns null when Status is missing or names no Statuses member.
        /// </summary>
        private Statuses? GetShowStatus(XElement showE)
        {
            string statusS = GetAttributeValue(showE, "", "Status");
            Statuses status;
            if (Enum.TryParse(statusS, out status)) return status;
            else return null;
        }

        private EpExternalTypes GetEpisodeType(XElement date)
        {
            string episodeType = GetAttributeValue(date, "", "Type");

            // Enum.Parse is case-sensitive and throws when the Type text names no EpExternalTypes
            // member.
            EpExternalTypes type = (EpExternalTypes)Enum.Parse(typeof(EpExternalTypes), episodeType);

            return type;
        }

        private void GetEpisode(XElement date, out string episodeString, out int? episodeNumber)
        {
            // The text is always kept. A number is set only when the whole text parses as an int,
            // so "12" gives 12 and "12a" gives null.
            episodeString = GetAttributeValue(date, "", "Episode");
            episodeNumber = null;
            int episode = -1;
            if (int.TryParse(episodeString, out episode)) episodeNumber = episode;
        }

        public string GetAttributeValue(XElement xElement, string element, string attribute)
        {
            return Common.GetAttributeValue(xElement, element, attribute);
        }

        /// <summary>
        /// Every episode is filed under its date key, with the list created on first use. Extra and
        /// Skip entries are left out of the season's list, so they are not counted among its
        /// episodes.
        /// </summary>
        private void AddEpisodeToShow(TVEpisode episode, ref Dictionary<long, List<TVEpisode>> episodes, TVSeason tvSeason)
        {
            long epKey = Common.GetEpisodeKey(episode.Date);
            if (!episodes.ContainsKey(epKey)) episodes.Add(epKey, new List<TVEpisode>());

            switch (episode.Type)
            {
                case EpInternalTypes.Extra:
                case EpInternalTypes.Skip: break;

                default: tvSeason.TvEpisodes.Add(episode); break;
            }
            episodes[epKey].Add(episode);
        }

        private void PrintEpisodeDebugInfo(TVShow show, Dictionary<long, List<TVEpisode>> episodes)
        {
            bool foundEp = false;

            if (DEBUG_SHOWS_MODE)
            {
                // Filters the whole date map to this show's episodes by title.
                foreach (TVEpisode ep in episodes.Values.SelectMany(list => list.Where(episode => episode.TvSeason.Show.Title == show.Title)))
                {
                    // The third column is one of two fixed strings, chosen by whether the episode
                    // has a date.
                    Console.WriteLine("{2}\t{1:dddd dd-MM-yyyy}\t{3}\t{0}",
                        ep.TvSeason.FullTitle, ep.Date, ep.Date == null ? "" : "Season", ep.Date == null ? "0x0194" : "0x0191");
                    foundEp = true;
                }

                if (foundEp) Console.WriteLine();
            }
        }
    }
}
