/*
 * Plain data holder describing a CPU in a profile response; every member is nullable or a string,
 * so any value may be absent.
 */
using System;

namespace Predictor.Services.Responses.Profile
{
    public class CpuResult
    {
        public DateTimeOffset? Time { get; set; }
        public string Model { get; set; }
        public string Type { get; set; }
        public string Speed { get; set; }
        public int? Chips { get; set; }
        public int? Cores { get; set; }
        public string Multithreading { get; set; }
    }
}
