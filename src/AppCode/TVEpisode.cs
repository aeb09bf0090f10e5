/*
 * Turns one XML episode element into a schedule entry. The constructor takes a numbering counter
 * by ref and advances it, then reads the element's attributes through Common.GetAttributeValue. It
 * settles Date in order: first the passed date, then a Year plus Month override, then a Year plus
 * Season start month override, with the last one that applies winning. Day is worked out before
 * those overrides, so it reflects the passed date. Ticks turns the final Date into a key, which is
 * -1 when Date is null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using TV_Schedule.AppCode.Serialised;
using TV_Schedule.AppCode.Enums;
using TV_Schedule.AppCode;
using TV_Schedule.Helper;

namespace TV_Schedule.AppCode
{
  public class TVEpisode
  {
    public TVSeason TvSeason { get; private set; }
    public XElement EpisodeElement { get; private set; }

    /// <summary>
    /// Return the episode's internal LINQ key value.
    /// </summary>
    public long Ticks { get { return Common.GetEpisodeKey(Date); } }

    public string Title { get; private set; }

    public EpExternalTypes? TypeExternalFirst { get; private set; }
    public EpExternalTypes TypeExternal { get; private set; }
    public EpInternalTypes Type { get; private set; }
    public string EpisodeString { get; private set; }
    public int? EpisodeNumber { get; private set; }
    public DateTime? Date { get; private set; }
    public ShowDays? Day { get; private set; }
    public int? Year { get; private set; }
    public Seasons? Season { get; private set; }

    public List<AdditionalDate> AdditionalDates { get; set; }

    public bool IsMove { get; private set; }

    public string BingeReleased { get; set; }

    public bool IsSpecial { get; private set; }

    public bool HasEpNum { get; private set; }

    /// <summary>
    /// True for a special whose season is not organised by episode, as reported by
    /// TvSeason.IsByEpisode.
    /// </summary>
    public bool IsNonSeasonedSpecial { get { return !TvSeason.IsByEpisode && IsSpecial; } }

    public bool IsEnd { get; set; }
    public bool IsEndSpecified { get; set; }

    /// <summary>
    /// True whenever no ReturnDate entry is present, including while AdditionalDates is still
    /// empty.
    /// </summary>
    public bool IsReturnTBD
    {
      get
      {
        return !AdditionalDates.Exists(ad => ad.DateType == AdditionalDateTypes.ReturnDate);
      }
    }


    /// <summary>
    /// Additional text to display regarding the episode.
    /// Mostly used for the two-or-more-parters, but can be
    /// for other purposes.
    /// </summary>
    public string Info { get; set; }

    public TVEpisode(TVShow show, TVSeason tvSeason, XElement episodeElement, DateTime? date, EpInternalTypes type,
      EpExternalTypes? typeExternalFirst, EpExternalTypes typeExternal,
      string episodeString, ref int? episodeNumber, bool isMove, bool forReal)
    {
      // Any first-part type marks this entry as the host of a multi-part group; Info is read only
      // in that case.
      bool isDoublePlusHost = typeExternalFirst.HasValue;

      TvSeason = tvSeason;
      EpisodeElement = episodeElement;
      Date = date;
      Type = type;
      TypeExternalFirst = typeExternalFirst;
      TypeExternal = typeExternal;
      EpisodeString = episodeString;
      AdditionalDates = new List<AdditionalDate>();

      // Skip and Break reuse the current number without advancing it; all others take it and
      // post-increment, e.g. 5 becomes 5 while the counter moves to 6.
      if (Type != EpInternalTypes.Skip && Type != EpInternalTypes.Break)
      {
        EpisodeNumber = episodeNumber++;
      }
      else
        EpisodeNumber = episodeNumber;

      // This is the host case where the group starts with Lone; such a host still reads Title and
      // may be special.
      bool IsMultiEpHost = isDoublePlusHost && TypeExternalFirst.Value == EpExternalTypes.Lone;
      bool IsSingleHost = TypeExternal == EpExternalTypes.Lone;

      IsMove = isMove;

      // Special needs Special="Yes" plus either a non-Lone type or a Lone-first host, so a plain
      // Lone is never special.
      IsSpecial = ((!IsSingleHost || IsMultiEpHost)
                        && Common.GetAttributeValue(EpisodeElement, "", "Special") == "Yes");

      // Only a Plus entry with an empty episode string lacks a number; for example, Plus with "3"
      // still has one.
      HasEpNum = (TypeExternal != EpExternalTypes.Plus ||
                       !String.IsNullOrEmpty(episodeString));

      // Special replaces the passed Type, even Skip or Break, but numbering above has already used
      // the original Type.
      if (IsSpecial)
        Type = EpInternalTypes.Special;

      IsEndSpecified = false;

      // BingeReleased stays unset when the attribute is absent, and ToString then shows
      // EpisodeString instead.
      string binge = Common.GetAttributeValue(EpisodeElement, "", "Binge");
      if (!String.IsNullOrEmpty(binge))
        BingeReleased = binge;


      // Entries that can be special read Title, while a plain Lone reads TitleAfter; this is the
      // same split used for IsSpecial.
      Title = Common.GetAttributeValue(episodeElement, "", !IsSingleHost || IsMultiEpHost ? "Title" : "TitleAfter");

      // A Lone's own Day names only its own episode; the episodes after it take their date's weekday.
      Day = GetDay(forReal && IsSingleHost && !IsMultiEpHost ? null : EpisodeElement, date, forReal);

      int year = 0;

      // A Year that doesn't parse leaves Year null and keeps the passed Date.
      if (int.TryParse(Common.GetAttributeValue(EpisodeElement, "", "Year"), out year))
      {
        Year = year;
        Months month;

        if (Enum.TryParse<Months>(
          Common.GetAttributeValue(EpisodeElement, "", "Month"), out month))
        {
          // The Months member's integer is used as the calendar month, so it must be 1 to 12; for
          // example, Year 2021 with a member worth 4 gives 1 April 2021.
          Date = new DateTime(Year.Value, (int)month, 1);
        }
      }
      else
        Year = null;

      Season = GetSeason(EpisodeElement);

      // This step runs after the Year/Month step, so Season wins when both are present.
      if (Season.HasValue)
      {
          SetSeasonBounds(EpisodeElement);
      }

      if (isDoublePlusHost)
        Info = Common.GetAttributeValue(EpisodeElement, "", "Info");
    }

    /// <summary>
    /// Get the season value.
    /// </summary>
    private Seasons? GetSeason(XElement episodeElement)
    {
      // An unknown Season name makes Enum.Parse throw rather than return null.
      string season = Common.GetAttributeValue(episodeElement, "", "Season");
      if (!String.IsNullOrEmpty(season))
        return (Seasons)System.Enum.Parse(typeof(Seasons), season);
      else
        return null;
    }

    /// <summary>
    /// Parse a string into enumeration member for a Day of Week.
    /// </summary>
    private ShowDays? GetDay(XElement episodeElement, DateTime? date, bool forReal)
    {
      string day = Common.GetAttributeValue(episodeElement, "", "Day");
      ShowDays? retval = null;

      // The literal "Day" counts as no day; any other text must name a ShowDays member, or
      // Enum.Parse throws.
      if (!String.IsNullOrEmpty(day) && day != "Day")
        retval = (ShowDays)Enum.Parse(typeof(ShowDays), day);
      // Only for real runs without an explicit day, the weekday's first three letters are parsed,
      // so Tuesday gives Tue; a null element from the constructor reaches this fallback directly.
      if (forReal && !retval.HasValue && date.HasValue)
        retval = (ShowDays)Enum.Parse(typeof(ShowDays), date.Value.DayOfWeek.ToString().Substring(0, 3));
      
      return retval;
    }

    /// <summary>
    /// Set the Date to the season's start date
    /// </summary>
    private void SetSeasonBounds(XElement episodeElement)
    {
      string s = Common.GetAttributeValue(episodeElement, "", "Year");

      // Year must be numeric here, so a Season without a Year throws at int.Parse.
      int year = int.Parse(s);
      // The start month is looked up by the Season's underlying integer in
      // ProcessEps.SeasonStartMonths.
      int month = ProcessEps.SeasonStartMonths[(int)Season.Value];

      Date = new DateTime(year, month, 1);
    }

    public override string ToString()
    {
      // Shows Day or "Non", the date or "No Date", and the season string, with a dot only when
      // TvSeason has a Season. BingeReleased replaces EpisodeString when set. Then come Type,
      // Season and Year when Season is set, the show title, and the episode title in brackets.
      return String.Format("{0} {1}: {2}{3}{4} ({5}{6}): {7}{8}",
        Day.HasValue ? Day.Value.ToString() : "Non",
        Date.HasValue ? Date.Value.ToString("dd-MMM-yy") : "No Date",
        TvSeason.SeasonString,
        TvSeason.Season.HasValue ? "." : "",
        String.IsNullOrEmpty(BingeReleased) ? EpisodeString : BingeReleased,
        Type.ToString(),
        Season.HasValue ? ": " + Season.Value + " " + Year.Value : "",
        TvSeason.Show.Title,
        string.IsNullOrEmpty(Title) ? "" : " (" + Title + ")");
    }
  }
}
