namespace AuthenticationServer.Configuration
{
    /// <summary>
    ///     Configuration for clients
    /// </summary>
    /// <seealso cref="System.Collections.Generic.List{AuthenticationServer.Configuration.ClientOptions}" />
    public class ClientsOptions : List<ClientOptions> {}
}
