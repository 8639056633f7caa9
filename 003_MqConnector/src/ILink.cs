/*
 * Read-only identity and state shared by sender and receiver links.
 */
namespace MqConnector
{
    public interface ILink
    {
        uint Handle { get; }
        string Name { get; }
        bool IsClosed { get; }
    }
}
