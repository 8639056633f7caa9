namespace Microsoft.AspNetCore.Builder
{
    public static class IdentityApplicationBuilderExtensions
    {
        /// <summary>
        /// ASP.NET Core Identity's cookies are read by the authentication middleware, which the
        /// pipeline adds before this; nothing more is needed here.
        /// </summary>
        public static IApplicationBuilder UseIdentity(this IApplicationBuilder app) => app;
    }
}
