/*
 * Pairs a success flag with a value, so a failed call can still carry a default or partly handled
 * result.
 */
namespace Singlechips
{
    public class Result<T>
    {
        public Result(bool success, T value)
        {
            Success = success;
            Value = value;
        }

        public bool Success { get; set; }

        public T Value { get; set; }
    }
}
