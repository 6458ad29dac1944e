namespace AppAndDevice
{
    /// <summary>
    /// Event data made of a single value.
    /// </summary>
    /// <typeparam name="T">Type of the value.</typeparam>
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        /// <summary>Gets the value the event carries.</summary>
        public T Value { get; private set; }
    }
}
