/*
 * Discovered instance type string, mapped both ways with DiscoveredInstance.
 */
namespace Predictor.Api.ViewModels.Profile;

public class DiscoveredInstanceTypeViewModel
{
  public string Type { get; set; }
}
