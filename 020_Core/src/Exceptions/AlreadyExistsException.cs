/*
 * Exception for an item that already exists, with the standard three constructors.
 */
namespace Core.Exceptions;

public class AlreadyExistsException : Exception
{

    public AlreadyExistsException() : base() { }

    public AlreadyExistsException(string message, Exception innerException) : base(message, innerException) { }

    public AlreadyExistsException(string message) : base(message) { }

}
