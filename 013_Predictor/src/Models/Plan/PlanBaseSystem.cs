/*
 * Identity shared by plan systems: an id, name, platform and type, all held as strings.
 */
using System;

namespace Predictor.Models.Plan
{
    public class PlanBaseSystem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Platform { get; set; }

        public string Type { get; set; }
    }
}
