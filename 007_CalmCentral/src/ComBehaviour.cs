using System;
using UnityEngine;

namespace CalmCentral
{
    /// <summary>
    /// Creates an abstract MonoBehaviour that adds communication functionality - allowing custom sub-classes to create
    /// custom messages and communication rules used with other objects.
    /// </summary>
    public abstract class ComBehaviour : MonoBehaviour, IComChannelListener {
        /// <summary>
        /// Invoked when a message is received from the given channel and has a given name.
        /// </summary>
        /// <param name="channel">The channel the message was sent from. This value is never null.</param>
        /// <param name="sender">The user that sent the message.</param>
        /// <param name="messageID">A unique identifier for the message type being sent.</param>
        /// <param name="args">Custom arguments sent in the message; sender defines what the values are and how many are included.</param>
        public abstract void OnComMessageReceived(ComChannel channel, ComUser sender, int messageID, object[] args);
        /// <summary>
        /// Invoked when a message is received from the given channel and has a given name.
        /// </summary>
        /// <param name="channel">The channel the message was sent from. This value is never null.</param>
        /// <param name="sender">The user that sent the message.</param>
        /// <param name="messageName">The name representing the message type being sent.</param>
        /// <param name="args">Custom arguments sent in the message; sender defines what the values are and how many are included.</param>
        public abstract void OnComMessageReceived(ComChannel channel, ComUser sender, string messageName, object[] args);

        /// <summary>
        /// Gets a list of channels this object should listen to. Channels are automatically created and, if necessary,
        /// do not process messages until they are populated with users.
        /// </summary>
        protected abstract string[] ListenChannels { get; }
        /// <summary>
        /// Null while disabled or when registration failed. Every method that needs it checks for
        /// null first, so they fail softly instead of throwing.
        /// </summary>
        private ComUser user;
        /// <summary>
        /// Gets the name that is used to identify this object within the communication system. By default this is the
        /// full name of the type, e.g. <see cref="System.Type.FullName"/>.
        /// </summary>
        protected virtual string ComName {
            get
            {
                // Names are unique ignoring case. With this default, a second enabled instance of
                // the same subclass gets null from RegisterUser, logs an error and cannot send or
                // listen.
                return GetType().FullName;
            }
        }

        /// <summary>
        /// Enables the communication behaviour
        /// </summary>
        protected void OnEnable() {
            // Registration has to come before joining channels, because ListenToChannel returns
            // false while user is null.
            user = Communicator.RegisterUser(ComName, this);
            if (user != null) {
                // A null array means no initial channels. A null element makes ListenToChannel
                // throw ArgumentNullException, which stops the remaining channels from being
                // joined.
                string[] channelNames = ListenChannels;
                if (channelNames != null) {
                    for (int i = 0; i < channelNames.Length; i++) {
                        ListenToChannel(channelNames[i]);
                    }
                }
            } else {
                Debug.LogError("Unable to register us as a user in the CalmCentral communication system.", this);
            }
        }

        /// <summary>
        /// Disables the communication behaviour
        /// </summary>
        protected void OnDisable() {
            if (user != null) {
                // Unregistering also removes the user from every channel and frees its ID for
                // reuse.
                if (!Communicator.UnregisterUser(user)) {
                    Debug.LogError("Unable to unregister us as a user from the CalmCentral communication system.", this);
                }
                // Cleared so later calls report failure instead of acting through a user whose ID
                // may now belong to someone else.
                user = null;
            }
        }

        /// <summary>
        /// Adds the object to listen to a given channel. This has the same effect as including an element of the same value in
        /// the array <see cref="ListenChannels"/>.
        /// </summary>
        /// <param name="channelName">The name of the channel to add.</param>
        /// <returns>True if the channel was successfully added; false if otherwise.</returns>
        protected bool ListenToChannel(string channelName) {
            if (channelName == null) {
                throw new ArgumentNullException("channelName");
            }
            // Returns false rather than throwing when this object is not registered.
            return user != null && Communicator.ListenToChannel(user, channelName);
        }

        /// <summary>
        /// Adds the object to listen to a given channel. This has the same effect as including an element of the same value in
        /// the array <see cref="ListenChannels"/>.
        /// </summary>
        /// <param name="channel">The channel to add.</param>
        /// <returns>True if the channel was successfully added; false if otherwise.</returns>
        protected bool ListenToChannel(ComChannel channel)
        {
            if (channel == null) {
                throw new ArgumentNullException("channel");
            }
            return user != null && Communicator.ListenToChannel(user, channel);
        }

        /// <summary>
        /// Removes the object from listening a given channel.
        /// </summary>
        /// <param name="channelName">The name of the channel to remove.</param>
        /// <returns>True if the channel was successfully removed; false if otherwise.</returns>
        protected bool UnlistenToChannel(string channelName) {
            if (channelName == null) {
                throw new ArgumentNullException("channelName");
            }
            return user != null && Communicator.UnlistenToChannel(user, channelName);
        }

        /// <summary>
        /// Removes the object from listening a given channel.
        /// </summary>
        /// <param name="channel">The channel to remove.</param>
        /// <returns>True if the channel was successfully removed; false if otherwise.</returns>
        protected bool UnlistenToChannel(ComChannel channel) {
            if (channel == null) {
                throw new ArgumentNullException("channel");
            }
            return user != null && Communicator.UnlistenToChannel(user, channel);
        }

        /// <summary>
        /// Broadcasts a message to a channel.
        /// </summary>
        /// <param name="channelName">The name of the channel to send the message to.</param>
        /// <param name="messageID">A unique identifier for the message type being sent.</param>
        /// <param name="args">An array of arguments to pass to the channel.</param>
        public void Broadcast(string channelName, int messageID, params object[] args) {
            if (channelName == null) {
                throw new ArgumentNullException("channelName");
            }
            // The channel is created even when this object is unregistered and the message is then
            // dropped.
            ComChannel channel = Communicator.FindOrCreateChannel(channelName);
            Broadcast(channel, messageID, args);
        }

        /// <summary>
        /// Broadcasts a message to a channel.
        /// </summary>
        /// <param name="channel">The channel to send the message to.</param>
        /// <param name="messageID">A unique identifier for the message type being sent.</param>
        /// <param name="args">An array of arguments to pass to the channel.</param>
        public void Broadcast(ComChannel channel, int messageID, params object[] args) {
            if (channel == null) {
                throw new ArgumentNullException("channel");
            }
            if (user != null) {
                // The channel skips the sender, so an object never receives its own broadcast.
                channel.Broadcast(user, messageID, args);
            } else {
                Debug.LogError("Unable to broadcast a message to the CalmCentral communication system due to not being registered. Message is ignored.", this);
            }
        }

        /// <summary>
        /// Broadcasts a message to a channel.
        /// </summary>
        /// <param name="channelName">The name of the channel to send the message to.</param>
        /// <param name="messageName">The name representing the message type being sent.</param>
        /// <param name="args">An array of arguments to pass to the channel.</param>
        public void Broadcast(string channelName, string messageName, params object[] args) {
            if (channelName == null) {
                throw new ArgumentNullException("channelName");
            }
            ComChannel channel = Communicator.FindOrCreateChannel(channelName);
            Broadcast(channel, messageName, args);
        }

        /// <summary>
        /// Broadcasts a message to a channel.
        /// </summary>
        /// <param name="channel">The channel to send the message to.</param>
        /// <param name="messageName">The name representing the message type being sent.</param>
        /// <param name="args">An array of arguments to pass to the channel.</param>
        public void Broadcast(ComChannel channel, string messageName, params object[] args) {
            if (channel == null) {
                throw new ArgumentNullException("channel");
            }
            // Only the name overload needs this check, because a message ID is an int and cannot
            // be null.
            if (messageName == null) {
                throw new ArgumentNullException("messageName");
            }
            if (user != null) {
                channel.Broadcast(user, messageName, args);
            } else {
                Debug.LogError("Unable to broadcast a message to the CalmCentral communication system due to not being registered. Message is ignored.", this);
            }
        }
    }
}
