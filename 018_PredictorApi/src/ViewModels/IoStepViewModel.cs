/*
 * One I/O step: its 32-bit step number and decimal busy value.
 */
using System;

namespace Predictor.Api.ViewModels
{
    public class IoStepViewModel
    {
        public Int32 Step { get; set; }
        public decimal Busy { get; set; }
    }
}
