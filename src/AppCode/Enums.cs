/*
 * Enumerations shared by the schedule code: additional-date kinds, categories, external and
 * internal episode types, months, seasons, weekdays, statistic groups and keys, and show statuses.
 * Most members carry explicit values, but StatGroups has none, so its members take 0 to 5 in
 * declaration order. Statistic.InitialiseStats turns each Statuses name into a Statistics key with
 * Enum.Parse, so those names must stay matched.
 */
namespace TV_Schedule.AppCode
{
    namespace Enums
    {
        public enum AdditionalDateTypes
        {
            ReturnDate = 0,
            MovesDate = 1,
            MovedDate = 2,
            Date = 3,
        }

        public enum Categories
        {
            Today = 0,
            Special = 1,
            Break = 2,
            Soon = 3,
            Later = 4,
            Past = 5,
            Future = 6,
        }

        /// <summary>
        /// The external set is larger than EpInternalTypes. Statistic tests TypeExternalFirst for
        /// BreakAfter and BreakBefore, but tests Type only against internal values such as Break.
        /// </summary>
        public enum EpExternalTypes
        {
            Tba = 0,
            Season = 1,
            Month = 2,
            Plus = 3,
            Solo = 4,
            Open = 5,
            Date = 6,
            Extra = 7,
            Lone = 8,
            Skip = 9,
            Break = 10,
            BreakAfter = 11,
            BreakBefore = 12,
            Filler = 13,
            FillerStart = 14,
            FillerStop = 15,
            End = 16,
            Special = 17
        }

        public enum EpInternalTypes
        {
            Tba = 0,
            Season = 1,
            Month = 2,
            Open = 3,
            Date = 4,
            Extra = 5,
            Skip = 6,
            Break = 7,
            Filler = 8,
            Special = 9,
        }

        public enum Months
        {
            /// <summary>
            /// Numbered 1 to 12, the same range as DateTime.Month.
            /// </summary>
            Jan = 1,
            Feb = 2,
            Mar = 3,
            Apr = 4,
            May = 5,
            Jun = 6,
            Jul = 7,
            Aug = 8,
            Sep = 9,
            Oct = 10,
            Nov = 11,
            Dec = 12,
        }

        public enum Seasons
        {
            Spring = 0,
            Summer = 1,
            Autumn = 2,
            Winter = 3,
        }

        public enum ShowDays
        {
            /// <summary>
            /// Monday is 0 and Sunday is 6, unlike System.DayOfWeek where Sunday is 0, so a plain
            /// cast between the two would shift the days; Tba (7) lies outside every weekday.
            /// </summary>
            Mon = 0,
            Tue = 1,
            Wed = 2,
            Thu = 3,
            Fri = 4,
            Sat = 5,
            Sun = 6,
            Tba = 7,
        }

        public enum StatGroups
        {
            Total,
            Week,
            Statuses,
            BreakReturn,
            StartEnd,
            Specials,
        }

        public enum Statistics
        {
            /// <summary>
            /// Test has no Statuses counterpart, and InitialiseStats never adds it to Stats.
            /// </summary>
            Test = 0,
            Total = 1,
            All = 2,
            Current = 3,
            Occasional = 4,
            Later = 5,
            OnHold = 6,
            Cancelled = 7,
            Specials = 8,
            Starting = 9,
            Ending = 10,
            Returning = 11,
            Breaks = 12,
            Breaking = 13,
        }

        public enum Statuses
        {
            /// <summary>
            /// Each name here must also exist in Statistics, because InitialiseStats finds its key
            /// by parsing the status name, and must have an entry in Statistic.StatusGroups.
            /// </summary>
            Current = 0,
            Occasional = 1,
            Later = 2,
            OnHold = 3,
            Cancelled = 4,
        }
    }
}
