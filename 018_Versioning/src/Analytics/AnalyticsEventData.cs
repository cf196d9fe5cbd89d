using System.Collections.Generic;

namespace Analytics
{
    /// <summary>
    /// Represents analytics event data.
    /// </summary>
    public sealed class AnalyticsEventData
    {
        /// <summary>
        /// The analytics data.
        /// </summary>
        private Dictionary<string, object> data = new Dictionary<string, object>();

        /// <summary>
        /// Gets the amount of data items.
        /// </summary>
        public int Count
        {
            get { return data.Count; }
        }

        /// <summary>
        /// Gets the internal analytics data.
        /// </summary>
        internal Dictionary<string, object> InternalData
        {
            // This is the live dictionary, not a copy. SendEvent passes it straight to the SDK.
            get { return data; }
        }

        /// <summary>
        /// Clears all data elements.
        /// </summary>
        public void Clear()
        {
            // Called by the pool each time an object is reused.
            data.Clear();
        }

        /// <summary>
        /// Adds an integer value.
        /// </summary>
        /// <param name="key">The data key.</param>
        /// <param name="value">The data value.</param>
        public void Add(string key, int value)
        {
            // Dictionary.Add throws on a duplicate or null key; use Set to overwrite.
            data.Add(key, value);
        }

        /// <summary>
        /// Adds a float value.
        /// </summary>
        /// <param name="key">The data key.</param>
        /// <param name="value">The data value.</param>
        public void Add(string key, float value)
        {
            data.Add(key, value);
        }

        /// <summary>
        /// Adds a boolean value.
        /// </summary>
        /// <param name="key">The data key.</param>
        /// <param name="value">The data value.</param>
        public void Add(string key, bool value)
        {
            data.Add(key, value);
        }

        /// <summary>
        /// Adds a string value.
        /// </summary>
        /// <param name="key">The data key.</param>
        /// <param name="value">The data value.</param>
        public void Add(string key, string value)
        {
            data.Add(key, value);
        }

        /// <summary>
        /// Sets an integer value.
        /// </summary>
        /// <param name="key">The data key.</param>
        /// <param name="value">The data value.</param>
        public void Set(string key, int value)
        {
            // The indexer adds a missing key or replaces an existing value, even one of another
            // type.
            data[key] = value;
        }

        /// <summary>
        /// Sets a float value.
        /// </summary>
        /// <param name="key">The data key.</param>
        /// <param name="value">The data value.</param>
        public void Set(string key, float value)
        {
            data[key] = value;
        }

        /// <summary>
        /// Sets a boolean value.
        /// </summary>
        /// <param name="key">The data key.</param>
        /// <param name="value">The data value.</param>
        public void Set(string key, bool value)
        {
            data[key] = value;
        }

        /// <summary>
        /// Sets a string value.
        /// </summary>
        /// <param name="key">The data key.</param>
        /// <param name="value">The data value.</param>
        public void Set(string key, string value)
        {
            data[key] = value;
        }

        /// <summary>
        /// Removes a data based on the key.
        /// </summary>
        /// <param name="key">The data key.</param>
        public void Remove(string key)
        {
            // Removing a key that is not present does nothing.
            data.Remove(key);
        }
    }
}
