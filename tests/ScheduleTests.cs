/*
 * Tests the plain weekly run, that the shipped example yields episodes for exactly the shows it
 * names, and that the DTD refuses an entry Type it does not list, reporting its line.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using TV_Schedule.AppCode;
using TV_Schedule.AppCode.Enums;
using Xunit;

namespace TV_Schedule.Tests
{
    public class ScheduleTests
    {
        [Fact]
        public void WeeklyOpenEntryWithEpisodes_LandsOnItsDayAndEndsTheSeason()
        {
            var eps = TestSchedule.Episodes("""
                <TVShow Status="Current"><Name>Show</Name>
                  <TVSeason Season="1" Episodes="4">
                    <Date Type="Open" Date="2026-10-01" Episode="1" Day="Thu" />
                  </TVSeason>
                </TVShow>
                """);

            // Four weekly Thursdays from 1 Oct 2026 fall on the 1st, 8th, 15th and 22nd, and the
            // fourth, matching Episodes="4", ends the season.
            Assert.Equal(new[] { 1, 8, 15, 22 }, eps.Select(ep => ep.Date.Value.Day));
            Assert.All(eps, ep => Assert.Equal(10, ep.Date.Value.Month));
            Assert.Equal(new int?[] { 1, 2, 3, 4 }, eps.Select(ep => ep.EpisodeNumber));
            Assert.Equal(new[] { false, false, false, true }, eps.Select(ep => ep.IsEnd));
            Assert.Equal(EpInternalTypes.Open, eps[0].Type);
            // The season's own episode list holds the same episodes in the same order as the
            // date-sorted output.
            Assert.Equal(eps, eps[0].TvSeason.TvEpisodes);
        }

        [Fact]
        public void ShippedExample_LoadsWithEpisodesForEachShow()
        {
            var episodes = TestSchedule.Process(TestSchedule.ExamplePath);

            var shows = XDocument.Load(TestSchedule.ExamplePath).Root.Elements("TVShow").Select(s => s.Element("Name").Value).ToList();
            var showsWithEpisodes = episodes.SelectMany(kvp => kvp.Value).Select(ep => ep.TvSeason.Show.Title).Distinct();
            Assert.NotEmpty(shows);
            // Sorted name lists are compared, so each named show must get at least one episode and
            // no other show may appear.
            Assert.Equal(shows.OrderBy(s => s), showsWithEpisodes.OrderBy(s => s));
        }

        [Fact]
        public void EntryTypeOutsideTheFormat_IsRefusedWithItsLine()
        {
            var path = TestSchedule.Write("""
                <TVShow Status="Current"><Name>Show</Name>
                  <TVSeason>
                    <Date Type="Weekly" Date="2026-10-01" />
                  </TVSeason>
                </TVShow>
                """);

            // The refusal comes from LoadAndValidateTvScheduleXml, before any episode computation;
            // ThrowsAny also accepts subclasses of XmlSchemaException.
            var ex = Assert.ThrowsAny<XmlSchemaException>(() => new PreProcessEps().LoadAndValidateTvScheduleXml(path));
            Assert.Equal(TestSchedule.LineOf(path, "Weekly"), ex.LineNumber);
        }
    }
}
