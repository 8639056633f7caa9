/*
 * Contract for creating IConnection instances for a broker address, optionally with a custom Open
 * frame and opened callback; it also exposes the AMQP library's SSL and SASL settings, whose
 * nested types the aliases name.
 */
using System.Threading.Tasks;
using Amqp;
using Amqp.Framing;
using ConnectionFactorySslSettings = global::Amqp.ConnectionFactory.SslSettings;
using ConnectionFactorySaslSettings = global::Amqp.ConnectionFactory.SaslSettings;

namespace MqConnector
{
    public interface IConnectionFactory
    {
        Task<IConnection> CreateAsync(Address address);

        Task<IConnection> CreateAsync(Address address, Open open, OnOpened onOpened);

        ConnectionFactorySslSettings SSL { get; }
        ConnectionFactorySaslSettings SASL { get; }
    }
}
