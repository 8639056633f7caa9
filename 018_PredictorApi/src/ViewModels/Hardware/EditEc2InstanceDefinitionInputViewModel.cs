/*
 * Instance definition input whose Platform is always Amazon via the overridden getter.
 */
using Predictor.Models.Hardware;

namespace Predictor.Api.ViewModels.Hardware
{
   public class EditEc2InstanceDefinitionInputViewModel : EditInstanceDefinitionInputViewModel
   {
      public override PlatformType Platform => PlatformType.Amazon;
   }
}
