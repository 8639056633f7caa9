/*
 * Stores one demand as plain columns with an int key inherited from GenericEntity. Its period is
 * kept as start and end month and year numbers, not as dates.
 */
using Core.EntityFramework.Entities;
using Predictor.Models;
using Predictor.Models.Calendar;

namespace Predictor.EntityFramework.Entities.Calendar
{
    /// <summary>
    /// A stored demand of the demand calendar; the members match Predictor.Models.Calendar.Demand.
    /// </summary>
    public class Demand : GenericEntity<int>
    {
        public string Name { get; set; }
        public string Service { get; set; }
        public string Description { get; set; }
        public decimal GrowthRate { get; set; }
        public GrowthType GrowthType { get; set; }
        /// <summary>
        /// Nothing here checks that months fall in 1 to 12 or that the end follows the start.
        /// </summary>
        public int StartMonth { get; set; }
        public int StartYear { get; set; }
        public int EndMonth { get; set; }
        public int EndYear { get; set; }
    }
}
