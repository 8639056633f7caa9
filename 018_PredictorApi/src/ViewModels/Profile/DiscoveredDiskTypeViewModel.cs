/*
 * Discovered disk type, given by name alone, in either direction.
 */
namespace Predictor.Api.ViewModels.Profile;

public class DiscoveredDiskTypeViewModel
{
  public string Name { get; set; }
}
