/*
 * Extends the prediction system with an attached system profile, and can be built either from a
 * bare system or from an existing prediction system plus a profile.
 */
using System;
using Newtonsoft.Json;
using Predictor.Models.Profile;

namespace Predictor.Models
{
    public class PredictionSystemProfile : PredictionModelSystem
    {
        public PredictionSystemProfile()
        {
        }

        public PredictionSystemProfile(Shared.Models.System system) : base(system)
        {
            Profile = null;
        }

        /// <summary>
        /// base(system) copies only Id, Name, Type and Platform, so the prediction fields are
        /// copied here; the WorkloadAttributes list is shared with the source, and the transient
        /// resolved workload set is not carried over.
        /// </summary>
        public PredictionSystemProfile(PredictionModelSystem system, SystemProfile profile) : base(system)
        {
            _ = system ?? throw new ArgumentNullException(nameof(system));

            Profile = profile;

            ModelInput = system.ModelInput;
            WorkloadSet = system.WorkloadSet;
            WorkloadAttributes = system.WorkloadAttributes;
            StartTime = system.StartTime;
            EndTime = system.EndTime;
        }

        public SystemProfile Profile { get; set; }
    }
}
