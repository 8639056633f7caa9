/*
 * Exposes a settings name as a HAL resource, with Name marked Sanitize.
 */
using Core.Attributes;
using Hal;

namespace Predictor.Api.ViewModels.Configuration;

public class SettingsViewModel : Resource
{
    [Sanitize]
    public string Name { get; set; }
}
