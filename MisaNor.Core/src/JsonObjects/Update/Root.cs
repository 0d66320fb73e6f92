/*
 * Plain data classes for update JSON: a root holds an array of binaries, each with version,
 * architecture, url, creation time and an optional end date.
 */
using System;

namespace MisaNor.Core.JsonObjects.Update
{
    public class Binary
    {
        public string version { get; set; }
        public string architecture { get; set; }
        public string url { get; set; }
        public DateTime created { get; set; }
        public DateTime? endDate { get; set; }
    }

    public class Rootobject
    {
        public Binary[] binaries { get; set; }
    }

}
