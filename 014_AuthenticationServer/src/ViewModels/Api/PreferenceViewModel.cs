/*
 * Key-value preference resource; the key is required and both strings carry Sanitize.
 */
using System.ComponentModel.DataAnnotations;
using Core.Attributes;
using Hal;

namespace AuthenticationServer.ViewModels.Api
{
    public class PreferenceViewModel : Resource
    {
        [Required]
        [Sanitize]
        public string Key { get; set; }

        [Sanitize]
        public string Value { get; set; }
    }
}
