/*
 * HAL resource wrapping advice entries under Data, which starts as an empty list.
 */
using System.Collections.Generic;
using HalApi = Hal;
using Predictor.Api.ViewModels.Results.Advice;

namespace Predictor.Api.ViewModels
{
    public class JobAdviceViewModel : HalApi.Resource
    {
        public ICollection<AdviceViewModel> Data { get; set; } = new List<AdviceViewModel>();
    }
}
