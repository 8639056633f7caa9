/*
 * Plain data holder describing an I/O device in a profile response, with an optional timestamp.
 */
using System;

namespace Predictor.Services.Responses.Profile
{
    public class IoResult
    {
        public DateTimeOffset? Time { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Vendor { get; set; }
        public string Product { get; set; }
        public string Path { get; set; }
    }
}
