/*
 * Gives a model a settable identifier of key type TKey.
 */
namespace Core.Models
{
    public interface IModel<TKey>
    {
        TKey Id { get; set; }
    }
}
