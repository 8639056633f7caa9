/*
 * One reclamation record for a single system, with its group, platform and reclamation type, plus
 * the time and the interval the figure covers.
 */
using System;

namespace Hre.Models.Reclamation
{
    public class ReclamationBySystem
    {
        public DateTimeOffset Time { get; set; }
        public string Group { get; set; }
        public string System { get; set; }
        public string Platform { get; set; }
        /// <summary>
        /// The CPU and memory configurations are nullable, so a record can be built when either one
        /// is unknown.
        /// </summary>
        public int? CpuConfiguration { get; set; }
        public int? MemoryConfiguration { get; set; }
        public string ReclamationType { get; set; }
        public int IntervalHours { get; set; }
        public string IntervalName { get; set; }
    }
}
