/*
 * Exception for a missing item, offering the standard three constructors.
 */
namespace Core.Exceptions;

public class NotFoundException : Exception
{

    public NotFoundException() : base() { }

    public NotFoundException(string message, Exception innerException) : base(message, innerException) { }

    public NotFoundException(string message) : base(message) { }

}
