/*
 * Exception type that is thrown with no message or with a message passed to the base Exception.
 */
namespace Hyperspectral.Expections
{
    public class InvalidArgumentsException : System.Exception
    {
        public InvalidArgumentsException()
        { }

        public InvalidArgumentsException(string err) : base(err)
        { }
    }
}
