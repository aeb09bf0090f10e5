using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TV_Schedule.AppCode;

namespace TV_Schedule.Tests
{
    /// <summary>
    /// Writes a schedule under the DOCTYPE of the shipped example and runs it through the
    /// program's own loader and episode computation.
    /// </summary>
    static class TestSchedule
    {
        public static readonly string ExamplePath = Path.Combine(AppContext.BaseDirectory, "Schedule.xml");

        /// <summary>
        /// Writes the TVShow elements under the example's DTD and root; returns the file's path.
        /// </summary>
        public static string Write(string shows)
        {
            string example = File.ReadAllText(ExamplePath);
            int start = example.IndexOf("<!DOCTYPE");
            string doctype = example.Substring(start, example.IndexOf("]>", start) + 2 - start);
            string path = Path.GetTempFileName();
            File.WriteAllText(path, doctype + "\n<TVSchedule>\n" + shows + "\n</TVSchedule>\n");
            return path;
        }

        public static Dictionary<long, List<TVEpisode>> Process(string path)
        {
            var preProcessEps = new PreProcessEps();
            var schedule = preProcessEps.LoadAndValidateTvScheduleXml(path);
            Dictionary<long, List<TVEpisode>> episodes = null;
            preProcessEps.ProcessEpisodes(schedule, ref episodes);
            return episodes;
        }

        /// <summary>
        /// Every computed episode of the given shows, in date order.
        /// </summary>
        public static List<TVEpisode> Episodes(string shows) =>
            Process(Write(shows)).SelectMany(kvp => kvp.Value).OrderBy(ep => ep.Date).ToList();

        /// <summary>
        /// The line of the written file that holds the given text.
        /// </summary>
        public static int LineOf(string path, string text) =>
            Array.FindIndex(File.ReadAllLines(path), line => line.Contains(text)) + 1;
    }
}
