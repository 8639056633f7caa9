/*
 * Discovered CPU traits; every number is nullable, so any may be missing.
 */
namespace Predictor.Api.ViewModels.Profile;

public class DiscoveredCpuTypeViewModel
{
  public string Name { get; set; }
  public int? TotalCores { get; set; }
  public int? Threads { get; set; }
  public int? MHz { get; set; }
}
