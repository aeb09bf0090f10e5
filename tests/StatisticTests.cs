/*
 * Checks the weekly statistics, which read shared static state: Statistic.AllEpisodes and
 * Statistic.WeeksEpisodes are set first, the latter as one week's selection, and only then is
 * InitialiseStats called. It also checks the Common XML helpers on an attribute, an element, a
 * plain string and null.
 */
using System;
using System.Linq;
using System.Xml;
using TV_Schedule.AppCode.Enums;
using TV_Schedule.AppCode.Serialised;
using TV_Schedule.Helper;
using Xunit;

namespace TV_Schedule.Tests
{
    public class StatisticTests
    {
        [Fact]
        public void WeekStatistics_CountSeasonsStatusesAndBreaks()
        {
            var episodes = TestSchedule.Process(TestSchedule.Write("""
                <TVShow Status="Current"><Name>Alpha</Name>
                  <TVSeason><Date Type="Open" Date="2026-11-02" Episode="1" Day="Mon" /></TVSeason>
                </TVShow>
                <TVShow Status="Current"><Name>Beta</Name>
                  <TVSeason Status="OnHold"><Date Type="Open" Date="2026-11-03" Episode="1" Day="Tue" /></TVSeason>
                </TVShow>
                <TVShow Status="Occasional"><Name>Gamma</Name>
                  <TVSeason>
                    <Date Type="Open" Date="2026-10-01" Episode="1" Day="Thu" />
                    <Date Type="BreakAfter" Date="2026-11-05" />
                  </TVSeason>
                </TVShow>
                """));
            // The week of Monday 16 Nov 2026, as ProcessEps.Refresh selects it.
            var weekStart = new DateTime(2026, 11, 16);
            Statistic.AllEpisodes = episodes;
            // Keys are tick counts, so the week runs from Monday 00:00 to one tick before the next
            // Monday, inclusive; Season, Month and Skip entries are left out.
            Statistic.WeeksEpisodes = episodes.Where(kvp => kvp.Key >= weekStart.Ticks && kvp.Key <= weekStart.AddDays(7).AddTicks(-1).Ticks)
                                              .SelectMany(kvp => kvp.Value)
                                              .Where(ep => ep.TypeExternal != EpExternalTypes.Season &&
                                                           ep.TypeExternal != EpExternalTypes.Month &&
                                                           ep.TypeExternal != EpExternalTypes.Skip);

            Statistic.InitialiseStats();
            var stats = Statistic.Stats;

            // There are more episodes than shows, so the Total of 3 below is not an episode count.
            Assert.True(episodes.Sum(kvp => kvp.Value.Count) > 3);
            Assert.Equal(3, stats[Statistics.Total].Count);
            Assert.Equal(1, stats[Statistics.Current].Count);
            // Current holds only one show, so Beta, whose season is OnHold, is counted here rather
            // than under Current.
            Assert.Equal(1, stats[Statistics.OnHold].Count);
            Assert.Equal(1, stats[Statistics.Occasional].Count);
            Assert.Equal(0, stats[Statistics.Occasional].SubStatistics.Single().Count);
            // Gamma stopped with a BreakAfter on 5 Nov, so it counts as on a break in the week of
            // 16 Nov.
            Assert.Equal(1, stats[Statistics.Breaks].Count);
            Assert.Equal(0, stats[Statistics.Cancelled].Count);
        }

        [Fact]
        public void XmlHelpers_ReadTheBoundNode()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Show Status=\"Current\"><Website>https://example.com</Website></Show>");

            Assert.Equal("Current", Common.GetXmlValue(doc.DocumentElement.Attributes["Status"]));
            Assert.Equal("https://example.com", Common.GetXmlValue(doc.DocumentElement.FirstChild));
            Assert.Equal("Collapsed", Common.GetXmlValue("Collapsed"));
            Assert.Null(Common.GetXmlValue(null));
            Assert.Equal("Current", Common.GetXmlAttributeValue(doc.DocumentElement.Attributes["Status"]));
            // For a node that is not an attribute, GetXmlAttributeValue returns that same node.
            Assert.Same(doc.DocumentElement, Common.GetXmlAttributeValue(doc.DocumentElement));
        }
    }
}
