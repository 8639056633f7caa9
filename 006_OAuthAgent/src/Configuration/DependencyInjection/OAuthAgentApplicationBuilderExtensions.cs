using System;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebSockets;
using Microsoft.Extensions.DependencyInjection;
using OAuthAgent.Configuration.DependencyInjection;

namespace OAuthAgent.Configuration.DependencyInjection
{
    public static class OAuthAgentApplicationBuilderExtensions
    {
        public static IMvcBuilder ConfigureOAuthAgent(this IMvcBuilder builder, string routeTemplate = "/oauth-agent")
        {
            if (builder == null)            
                throw new ArgumentNullException(nameof(builder));            

            // Loads the controller assembly by name so MVC discovers its controllers. Startup
            // fails if "MideNo.OAuthAgent" cannot be loaded.
            builder.AddApplicationPart(Assembly.Load(new AssemblyName("MideNo.OAuthAgent")));
            builder.Services.AddOAuthAgent();

            return builder;
        }
    }
}
