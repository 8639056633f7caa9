/*
 * Groups hardware definitions under one version; the list starts empty instead of null.
 */
using System;
using System.Collections.Generic;

namespace Predictor.Models.Hardware
{
    public class HardwareDefinitionFile 
    {
        public DefinitionFileVersion Version { get; set; }

        public IList<HardwareDefinition> Definitions { get; set; } = new List<HardwareDefinition>();
    }
}
