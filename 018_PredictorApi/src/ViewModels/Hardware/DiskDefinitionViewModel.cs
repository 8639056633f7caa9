/*
 * View model for disks whose Rotational flag is always false.
 */
using System;

namespace Predictor.Api.ViewModels.Hardware
{
   public class DiskDefinitionViewModel : BaseDiskDefinitionViewModel
   {
      public override Boolean Rotational => false;
   }
}
