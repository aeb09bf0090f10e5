/*
 * Records a date of a given kind together with the show day that Common.GetShowDay derives from
 * it, all fixed at construction because every setter is private.
 */
using System;
using TV_Schedule.AppCode.Enums;
using TV_Schedule.Helper;

namespace TV_Schedule.AppCode.Serialised
{
    public class AdditionalDate
    {
        public AdditionalDateTypes DateType { get; private set; }
        public DateTime Date { get; private set; }
        public ShowDays? Day { get; private set; }

        public AdditionalDate(AdditionalDateTypes dateType, DateTime date)
        {
            DateType = dateType;
            Date = date;
            Day = Common.GetShowDay(date);
        }
    }
}
