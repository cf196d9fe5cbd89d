namespace CalmCentral
{
    /// <summary>
    /// A value representing a user of the communication system, allowing it to broadcast and listen to channels.
    /// This value is associate with the user's listener - callback values that get invoked upon receiving a message
    /// from any channel.
    /// </summary>
    public sealed class ComUser {
        /// <summary>
        /// This is the user's index in Communicator's user list, and it is reused after
        /// unregistration.
        /// </summary>
        private readonly int id;
        private readonly string name;
        private readonly IComChannelListener listener;

        /// <summary>
        /// The ID of the user. This identifier is unique among registered users; the ID of an unregistered user
        /// may be assigned to a user registered later. This value is never negative.
        /// </summary>
        public int ID
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// The name of the user.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        internal ComUser(int id, string name, IComChannelListener listener) {
            this.id = id;
            this.name = name;
            this.listener = listener;
        }

        internal void Broadcast(ComChannel channel, ComUser sender, int messageID, object[] args) {
            // A null listener is accepted, and messages sent to it are dropped.
            if (listener != null) {
                listener.OnComMessageReceived(channel, sender, messageID, args);
            }
        }

        internal void Broadcast(ComChannel channel, ComUser sender, string messageName, object[] args) {
            if (listener != null) {
                listener.OnComMessageReceived(channel, sender, messageName, args);
            }
        }

        /// <summary>
        /// Gets a textual description of the user; this is the user's name.
        /// </summary>
        /// <returns>The user's name.</returns>
        public override string ToString()
        {
            return name;
        }
    }
}
