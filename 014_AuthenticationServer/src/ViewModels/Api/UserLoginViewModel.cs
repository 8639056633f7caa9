/*
 * Resource describing one external login: its provider, display name and key.
 */
using Hal;

namespace AuthenticationServer.ViewModels.Api
{
    public class UserLoginViewModel : Resource
    {
        public string Provider { get; set; }
        public string DisplayName { get; set; }
        public string ProviderKey { get; set; }
    }
}
