/*
 * Checks the episode rules by writing small schedules with TestSchedule, running them through the
 * loader and the episode computation, and asserting on the episodes in date order. The cases are a
 * season with no episode count, a break with a known return date, a moving Lone entry, the dating
 * of Season, Month and Tba entries, and two input errors: entries out of date order and an Open
 * entry off its Day.
 */
using System;
using System.Linq;
using TV_Schedule.AppCode;
using TV_Schedule.AppCode.Enums;
using TV_Schedule.Exceptions;
using TV_Schedule.Helper;
using Xunit;

namespace TV_Schedule.Tests
{
    public class EpisodeRulesTests
    {
        [Fact]
        public void NumberedSeasonWithoutEpisodes_StopsAt26()
        {
            var eps = TestSchedule.Episodes("""
                <TVShow Status="Current"><Name>Show</Name>
                  <TVSeason Season="1">
                    <Date Type="Open" Date="2026-10-01" Episode="1" Day="Thu" />
                  </TVSeason>
                </TVShow>
                """);

            // With no Episodes attribute the weekly run stops at 26: from Thu 1 Oct 2026, episode
            // 26 falls 25 weeks (175 days) later, on 25 Mar 2027, and only that episode is flagged
            // as the end.
            Assert.Equal(26, eps.Count);
            Assert.Equal(26, eps.Last().EpisodeNumber);
            Assert.Equal(new DateTime(2027, 3, 25), eps.Last().Date);
            Assert.Equal(new[] { eps.Last() }, eps.Where(ep => ep.IsEnd));
        }

        [Fact]
        public void BreakWeeks_KeepTheNextNumberAndCarryTheReturnDate()
        {
            var eps = TestSchedule.Episodes("""
                <TVShow Status="Current"><Name>Show</Name>
                  <TVSeason Season="1" Episodes="12">
                    <Date Type="Open" Date="2026-10-01" Episode="1" Day="Thu" />
                    <Date Type="BreakAfter" Date="2026-11-19" />
                    <Date Type="BreakBefore" Date="2027-01-07" Day="Thu" />
                  </TVSeason>
                </TVShow>
                """);
            var returnDate = new DateTime(2027, 1, 7);

            var lastAired = eps.Single(ep => ep.Date == new DateTime(2026, 11, 19));
            // Weekly from 1 Oct, 19 Nov is the eighth Thursday, so the episode that carries the
            // BreakAfter entry is number 8.
            Assert.Equal(8, lastAired.EpisodeNumber);
            Assert.Equal(EpExternalTypes.BreakAfter, lastAired.TypeExternalFirst);

            var breaks = eps.Where(ep => ep.Type == EpInternalTypes.Break).ToList();
            // The gap before the 7 Jan return holds six weekly Break entries, 26 Nov to 31 Dec,
            // each numbered 9 (the next episode to air) and each carrying the known return date,
            // so none is return-TBD.
            Assert.Equal(Enumerable.Range(0, 6).Select(w => new DateTime(2026, 11, 26).AddDays(7 * w)), breaks.Select(ep => (DateTime)ep.Date));
            Assert.All(breaks, ep => Assert.Equal(9, ep.EpisodeNumber));
            Assert.All(breaks, ep => Assert.Equal(returnDate, ep.AdditionalDates.Single(ad => ad.DateType == AdditionalDateTypes.ReturnDate).Date));
            Assert.All(breaks, ep => Assert.False(ep.IsReturnTBD));

            var back = eps.Where(ep => ep.Date >= returnDate).ToList();
            Assert.Equal(EpExternalTypes.BreakBefore, back[0].TypeExternalFirst);
            // Airing resumes on 7 Jan with episodes 9 to 12, and Episodes="12" makes the last one
            // the end.
            Assert.Equal(Enumerable.Range(9, 4).Cast<int?>(), back.Select(ep => ep.EpisodeNumber));
            Assert.True(back.Last().IsEnd);
        }

        [Fact]
        public void LoneMove_MarksThePlaceholderAndTheMovedEpisodeThenResumesTheWeek()
        {
            // A moving Lone's Episode numbers the first slot it makes: the placeholder.
            var eps = TestSchedule.Episodes("""
                <TVShow Status="Current"><Name>SameWeek</Name>
                  <TVSeason Season="1" Episodes="10">
                    <Date Type="Open" Date="2026-11-04" Episode="1" Day="Wed" />
                    <Date Type="Lone" Date="2026-12-17" Moves="Yes" Episode="7" Day="Thu" />
                  </TVSeason>
                </TVShow>
                <TVShow Status="Current"><Name>NextWeek</Name>
                  <TVSeason Season="1" Episodes="10">
                    <Date Type="Open" Date="2026-11-04" Episode="1" Day="Wed" />
                    <Date Type="Lone" Date="2026-12-17" Moves="NextWeek" Episode="6" />
                  </TVSeason>
                </TVShow>
                """);
            var moved = new DateTime(2026, 12, 17);
            TVEpisode On(string show, DateTime date) => eps.Single(ep => ep.TvSeason.Show.Title == show && ep.Date == date);
            DateTime? Additional(TVEpisode ep, AdditionalDateTypes type) => ep.AdditionalDates.SingleOrDefault(ad => ad.DateType == type)?.Date;

            // SameWeek's placeholder is the Wednesday before the Thursday move (16 Dec, episode 7;
            // moved episode 8), while NextWeek's Lone carries Episode 6, so its placeholder is 9
            // Dec and the moved episode 7 airs on 17 Dec.
            foreach (var (show, placeholderDate) in new[] { ("SameWeek", new DateTime(2026, 12, 16)), ("NextWeek", new DateTime(2026, 12, 9)) })
            {
                var placeholder = On(show, placeholderDate);
                var movedEp = On(show, moved);
                Assert.Equal(moved, Additional(placeholder, AdditionalDateTypes.MovesDate));
                // The moved episode's MovedDate is the Wednesday slot it left, while its own Day
                // follows its Thursday date.
                Assert.Equal(ShowDays.Wed, Common.GetShowDay(Additional(movedEp, AdditionalDateTypes.MovedDate).Value));
                Assert.True(movedEp.IsMove);
                Assert.Equal(EpExternalTypes.Lone, movedEp.TypeExternalFirst);
                Assert.Equal(placeholder.EpisodeNumber + 1, movedEp.EpisodeNumber);

                // After the move the weekly run goes on, on its own day, to the season's end.
                var season = movedEp.TvSeason.TvEpisodes;
                // Numbers run 1 to 10 with no gap across placeholder and moved episode; for
                // NextWeek the end falls on Wed 6 Jan 2027.
                Assert.Equal(Enumerable.Range(1, 10).Cast<int?>(), season.Select(ep => ep.EpisodeNumber));
                Assert.All(season, ep => Assert.Equal(Common.GetShowDay(ep.Date.Value), ep.Day));
                Assert.True(season.Last().IsEnd);
                Assert.Equal(ShowDays.Wed, season.Last().Day);
            }

            Assert.DoesNotContain(eps, ep => ep.TvSeason.Show.Title == "SameWeek" && ep.Type == EpInternalTypes.Skip);
            // Moving to the next week leaves 16 Dec, the Wednesday between placeholder and moved
            // episode, as a Skip that is in the output but not in the season's episode list.
            var skip = Assert.Single(eps, ep => ep.TvSeason.Show.Title == "NextWeek" && ep.Type == EpInternalTypes.Skip);
            Assert.Equal(new DateTime(2026, 12, 16), skip.Date);
            Assert.DoesNotContain(skip, skip.TvSeason.TvEpisodes);
        }

        [Fact]
        public void SeasonMonthAndTbaEntries_AreDatedByTheirKind()
        {
            // Process is called directly so the dictionary keys stay visible and the Tba entry can
            // be looked up by its key.
            var episodes = TestSchedule.Process(TestSchedule.Write("""
                <TVShow Status="Later"><Name>Show</Name>
                  <TVSeason Season="1"><Date Type="Season" Season="Autumn" Year="2027" /></TVSeason>
                  <TVSeason Season="2"><Date Type="Month" Month="Feb" Year="2028" /></TVSeason>
                  <TVSeason Season="3"><Date Type="Tba" /></TVSeason>
                </TVShow>
                """));
            var eps = episodes.SelectMany(kvp => kvp.Value).ToList();

            var season = eps.Single(ep => ep.Type == EpInternalTypes.Season);
            // A Season entry is dated the first of the month ProcessEps.SeasonStartMonths gives
            // for that season, and a Month entry the first of its month.
            Assert.Equal(new DateTime(2027, ProcessEps.SeasonStartMonths[(int)Seasons.Autumn], 1), season.Date);
            Assert.Equal(new DateTime(2028, 2, 1), eps.Single(ep => ep.Type == EpInternalTypes.Month).Date);
            // A Tba entry has no date and is filed under Common.DATE_TBD_KEY as that key's only
            // episode.
            var tba = Assert.Single(episodes[Common.DATE_TBD_KEY]);
            Assert.Equal(EpInternalTypes.Tba, tba.Type);
            Assert.Null(tba.Date);
        }

        [Fact]
        public void EntriesOutOfDateOrder_Throw()
        {
            // The Lone entry's date, 1 Oct, comes before the Open entry's 8 Oct.
            var path = TestSchedule.Write("""
                <TVShow Status="Current"><Name>Show</Name>
                  <TVSeason>
                    <Date Type="Open" Date="2026-10-08" Episode="1" Day="Thu" />
                    <Date Type="Lone" Date="2026-10-01" />
                  </TVSeason>
                </TVShow>
                """);

            // Assert.Throws matches the exact Exception type, so a derived exception here fails
            // the test.
            var ex = Assert.Throws<Exception>(() => TestSchedule.Process(path));
            Assert.Contains("not ordered", ex.Message);
        }

        [Fact]
        public void OpenEntryOffItsDay_ThrowsAtItsLine()
        {
            // 1 Oct 2026 is a Thursday, so an Open entry declared for Monday does not land on its
            // day.
            var path = TestSchedule.Write("""
                <TVShow Status="Current"><Name>Show</Name>
                  <TVSeason>
                    <Date Type="Open" Date="2026-10-01" Episode="1" Day="Mon" />
                  </TVSeason>
                </TVShow>
                """);

            var ex = Assert.Throws<XmlXElementException>(() => TestSchedule.Process(path));
            // The reported LineNumber is the Open element's line in the written file, counted from
            // one as LineOf counts it.
            Assert.Equal(TestSchedule.LineOf(path, "Type=\"Open\""), ex.LineNumber);
        }
    }
}
