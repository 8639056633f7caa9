/*
 * Plain data holder pairing an instance name with its type.
 */
namespace Predictor.Services.Responses.Profile
{
    public class InstanceResult
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
