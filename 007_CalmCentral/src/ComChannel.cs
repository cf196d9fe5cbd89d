using System;
using System.Collections.Generic;

namespace CalmCentral
{
    /// <summary>
    /// A channel used to broadcast messages to listeners.
    /// </summary>
    public sealed class ComChannel {
        private readonly string name;
        /// <summary>
        /// Each user appears at most once, because AddUser rejects duplicates.
        /// </summary>
        private List<ComUser> users = new List<ComUser>();

        /// <summary>
        /// The name of the channel; a friendly text-based value that identifies the channel.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// All users that are assigned to this channel.
        /// </summary>
        public ComUser[] Users {
            get
            {
                // Returns a copy, so callers cannot change membership through it.
                return users.ToArray();
            }
        }

        internal ComChannel(string name) {
            this.name = name;
        }

        internal bool AddUser(ComUser user) {
            // Rejecting duplicates keeps each member to one delivery per broadcast. Returns false
            // when the user is already present.
            if (!users.Contains(user)) {
                users.Add(user);
                return true;
            }
            return false;
        }

        internal bool RemoveUser(ComUser user) {
            return users.Remove(user);
        }

        /// <summary>
        /// Broadcasts a message to all listeners.
        /// </summary>
        /// <param name="sender">The sender of the message, or null to broadcast the message 'anonymously'.</param>
        /// <param name="messageID">A unique identifier for the message type being sent.</param>
        /// <param name="args">Custom arguments sent in the message.</param>
        public void Broadcast(ComUser sender, int messageID, params object[] args) {
            // Listener callbacks run on the calling thread while this lock is held.
            lock (users) {
                ComUser[] snapshot = users.ToArray();
                for (int i = 0; i < snapshot.Length; i++) {
                    // Compared by reference. A null sender matches no member, so every member
                    // receives the message. A member that left during this broadcast is skipped.
                    if (snapshot[i] != sender && users.Contains(snapshot[i])) {
                        snapshot[i].Broadcast(this, sender, messageID, args);
                    }
                }
            }
        }

        /// <summary>
        /// Broadcasts a message to all listeners.
        /// </summary>
        /// <param name="sender">The sender of the message, or null to broadcast the message 'anonymously'.</param>
        /// <param name="messageName">The name representing the message type being sent.</param>
        /// <param name="args">Custom arguments sent in the message.</param>
        public void Broadcast(ComUser sender, string messageName, params object[] args) {
            lock (users) {
                ComUser[] snapshot = users.ToArray();
                for (int i = 0; i < snapshot.Length; i++) {
                    if (snapshot[i] != sender && users.Contains(snapshot[i])) {
                        snapshot[i].Broadcast(this, sender, messageName, args);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a textual description of the channel based on its name.
        /// </summary>
        /// <returns>The name of the channel.</returns>
        public override string ToString()
        {
            return name;
        }
    }
}
