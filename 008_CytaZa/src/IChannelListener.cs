using UnityEngine;

namespace CytaZa
{
    /// <summary>
    /// Implement in class to subscribe to channels
    /// </summary>
    public interface IChannelListener
    {
        /// <summary>
        /// args carries the message payload in the order it was sent.
        /// </summary>
        void OnMessageReceived(ScriptChannel channel, string messageName, object[] args);
    }
}
