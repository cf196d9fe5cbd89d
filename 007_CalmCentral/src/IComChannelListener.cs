namespace CalmCentral
{
    /// <summary>
    /// Implemented by a value instantiated by a <see cref="ComUser"/>; a listener listens for values sent by
    /// the user and sent over a channel.
    /// </summary>
    /// <seealso cref="ComChannel"/>
    public interface IComChannelListener {
        /// <summary>
        /// Invoked when a message is received from the given channel and has a given name.
        /// </summary>
        /// <param name="channel">The channel the message was sent from. This value is never null.</param>
        /// <param name="sender">The user that sent the message.</param>
        /// <param name="messageID">A unique identifier for the message type being sent.</param>
        /// <param name="args">Custom arguments sent in the message; sender defines what the values are and how many are included.</param>
        void OnComMessageReceived(ComChannel channel, ComUser sender, int messageID, object[] args);
        /// <summary>
        /// Invoked when a message is received from the given channel and has a given name.
        /// </summary>
        /// <param name="channel">The channel the message was sent from. This value is never null.</param>
        /// <param name="sender">The user that sent the message.</param>
        /// <param name="messageName">The name representing the message type being sent.</param>
        /// <param name="args">Custom arguments sent in the message; sender defines what the values are and how many are included.</param>
        void OnComMessageReceived(ComChannel channel, ComUser sender, string messageName, object[] args);
    }
}
