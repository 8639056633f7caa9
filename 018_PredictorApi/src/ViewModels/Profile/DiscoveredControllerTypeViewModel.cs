/*
 * Discovered controller type, given by name alone, in either direction.
 */
namespace Predictor.Api.ViewModels.Profile;

public class DiscoveredControllerTypeViewModel
{
  public string Name { get; set; }
}
