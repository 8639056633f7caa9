/*
 * One dated, optional decimal point in an unhealthy system's value series.
 */
namespace Hre.Models
{
    using System;

    public class HealthValue : IHealthValue
    {
        public DateTimeOffset Date { get; set; }
        public decimal? Value { get; set; }
    }
}
