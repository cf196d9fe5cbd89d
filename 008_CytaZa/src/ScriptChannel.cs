/*
 * Named message channels are kept in a static registry, and listeners subscribe to a channel
 * either for one message name or for every message. FindOrCreate makes a channel on first use,
 * while Find only looks one up; nothing here removes a channel from the registry. Broadcast
 * delivers a message to the name-specific listeners and then to the global ones. While a broadcast
 * runs, any attempt to add or remove a listener on the same channel throws, because the lists are
 * being walked by index.
 */
using System;
using System.Collections.Generic;

namespace CytaZa {
	public class ScriptChannel {
		/// <summary>
		/// Keyed by channel name; it is shared by all callers and not guarded by any lock.
		/// </summary>
		private static Dictionary<string, ScriptChannel> channels = new Dictionary<string, ScriptChannel>();

        private string channelName;
        /// <summary>
        /// Set only while BroadcastMessage runs and checked by every add and remove method.
        /// </summary>
        private bool isBroadcasting;
        /// <summary>
        /// Created lazily on the first per-message subscription; each message name maps to its own
        /// listener list.
        /// </summary>
        private Dictionary<string, List<IChannelListener>> messageListeners;
        /// <summary>
        /// Created lazily; a listener in this list receives every message broadcast on this
        /// channel.
        /// </summary>
        private List<IChannelListener> allListeners;

        /// <summary>
        /// Unique name of this channel.
        /// </summary>
		public string Name { get { return channelName; } }

        /// <summary>
        /// How many channels are currently in process?
        /// </summary>
		public static int ChannelCount { get { return channels.Count; } }

        /// <summary>
        /// Names of all channels that are currently in process.
        /// </summary>
		public static IEnumerable<string> ChannelNames { get { return channels.Keys; } }

        /// <summary>
        /// All channels that are currently in process.
        /// </summary>
		public static IEnumerable<ScriptChannel> Channels { get { return channels.Values; } }

		private ScriptChannel(string channelName) {
			this.channelName = channelName;
		}

		public void AddListener(IChannelListener listener) {
            if (isBroadcasting) {
                throw new Exception("Not allowed to add listener during channel message receival!");
            }
            if (allListeners == null) {
				allListeners = new List<IChannelListener>();
			}
			// Adding the same listener twice is ignored, so a listener is notified at most once
			// per list.
			if (!allListeners.Contains(listener)) {
			    allListeners.Add(listener);
			}
		}

		public void AddListener(IChannelListener listener, string messageName) {
			if (isBroadcasting) {
				throw new Exception("Not allowed to add listener during channel message receival!");
			}
			if (messageListeners == null) {
				messageListeners = new Dictionary<string, List<IChannelListener>>();
			}
			List<IChannelListener> listeners;
			// The list for a message name is created on its first subscription and kept even after
			// it becomes empty.
			if (!messageListeners.TryGetValue(messageName, out listeners)) {
				listeners = new List<IChannelListener>();
				messageListeners.Add(messageName, listeners);
			}
			if (!listeners.Contains(listener)) {
				listeners.Add(listener);
			}
		}

		/// <summary>
		/// Removes only the global subscription and leaves per-message subscriptions in place;
		/// RemoveListenerFromAll clears both.
		/// </summary>
		public void RemoveListener(IChannelListener listener) {
			if (isBroadcasting) {
				throw new Exception("Not allowed to remove listener during channel message receival!");
			}
			if (allListeners != null) {
                allListeners.Remove(listener);
			}
		}

		public void RemoveListener(IChannelListener listener, string messageName) {
			if (isBroadcasting) {
				throw new Exception("Not allowed to remove listener during channel message receival!");
			}
			List<IChannelListener> listeners;
			if (messageListeners != null && messageListeners.TryGetValue(messageName, out listeners)) {
				listeners.Remove(listener);
			}
		}

        /// <summary>
        /// A listener subscribed both globally and to a message name receives a broadcast of that
        /// name twice, once from each list, so this removes it from both kinds.
        /// </summary>
        public void RemoveListenerFromAll(IChannelListener listener) {
            if (isBroadcasting) {
                throw new Exception("Not allowed to remove listener during channel message receival!");
            }
            if (allListeners != null) {
                allListeners.Remove(listener);
            }
            if (messageListeners != null) {
                var lists = messageListeners.Values;
                foreach (var entry in lists) {
                    entry.Remove(listener);
                }
            }
        }

		/// <summary>
		/// Through this overload, listeners receive null rather than an empty array for args.
		/// </summary>
		public void Broadcast(string messageName) {
			BroadcastMessage(messageName, null);
		}

		public void Broadcast(string messageName, params object[] args) {
			BroadcastMessage(messageName, args);
		}

		private void BroadcastMessage(string messageName, object[] args) {
			// Listeners for the message name fire before global listeners. An exception from a
			// listener still resets isBroadcasting before it propagates.
			isBroadcasting = true;
			try {

			// Fire the message to listeners to this message.
			List<IChannelListener> listeners;
			if (messageListeners != null && messageListeners.TryGetValue(messageName, out listeners)) {
				for (int i = 0; i < listeners.Count; i++) {
					listeners[i].OnMessageReceived(this, messageName, args);
				}
			}

			// Fire the message to global listeners.
			if (allListeners != null) {
				for (int i = 0; i < allListeners.Count; i++) {
					allListeners[i].OnMessageReceived(this, messageName, args);
				}
			}

			} finally {
				isBroadcasting = false;
			}
		}

        public static ScriptChannel Find(string channelName) {
            ScriptChannel channel;
            if (channels.TryGetValue(channelName, out channel)) {
                return channel;
            }
            return null;
        }

        public static ScriptChannel FindOrCreate(string channelName) {
            ScriptChannel channel;
            // A second call with the same name returns the same instance.
            if (!channels.TryGetValue(channelName, out channel)) {
                channel = new ScriptChannel(channelName);
                channels.Add(channelName, channel);
            }
            return channel;
        }

        public override string ToString() {
            return this.channelName;
        }
    }
}
