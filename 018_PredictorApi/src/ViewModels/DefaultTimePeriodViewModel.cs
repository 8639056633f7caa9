/*
 * HAL resource carrying a start and end time as 64-bit integers.
 */
using System;
using HalApi = Hal;

namespace Predictor.Api.ViewModels
{
    public class DefaultTimePeriodViewModel: HalApi.Resource
    {
        public Int64 StartTime { get; set; }
        public Int64 EndTime { get; set; }
    }
}
