/*
 * Lets a Maybe sit in a using block, and disposes the wrapped value only when one is present.
 */
namespace Daldario.Viis.Hypervisors.Common
{
    public class DisposableMaybe<T> : System.IDisposable
    {
        public DisposableMaybe(Maybe<T> value) => _value = value;
        public T Value => _value.Value;
        public void Dispose()
        {
            // The cast throws InvalidCastException when the held value does not implement
            // IDisposable.
            if (_value.HasValue)
            {
                ((System.IDisposable)_value.Value)?.Dispose();
            }
        }

        private readonly Maybe<T> _value;
    }
}
