using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace CalmCentral
{
    /// <summary>
    /// The central operator of the library; used to find/create users and channels to communicate over.
    /// </summary>
    public static class Communicator {
        /// <summary>
        /// Indexed by user ID. A null entry is a freed slot, and its index is queued in
        /// emptyUserSlots.
        /// </summary>
        static List<ComUser> users = new List<ComUser>();
        /// <summary>
        /// Keys are lowercased names, so "Foo" and "foo" count as the same user.
        /// </summary>
        static Dictionary<string, ComUser> userMap = new Dictionary<string, ComUser>();
        static Queue<int> emptyUserSlots = new Queue<int>();
        static List<ComChannel> channels = new List<ComChannel>();
        static Dictionary<string, ComChannel> channelMap = new Dictionary<string, ComChannel>();

        /// <summary>
        /// Runs once, on first use of Communicator, and runs every initializer class in every
        /// loaded assembly.
        /// </summary>
        static Communicator() {
            InitializeCommunicators();
        }

        /// <summary>
        /// Registers a user in the communication system. A user is required to broadcast messages and listen to channels
        /// for messages.
        /// </summary>
        /// <param name="name">The name of the user to register.</param>
        /// <param name="listener">The callback listener that receives message events.</param>
        /// <returns>A value representing the user, or null if the name is already taken.</returns>
        public static ComUser RegisterUser(string name, IComChannelListener listener) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            // Lowercased the same way as in FindUserByName and UnregisterUser, so all map lookups
            // agree.
            string lowerName = name.ToLower();

            ComUser user;
            lock (users) {
                lock (userMap) {
                    if (userMap.ContainsKey(lowerName)) {
                        return null;
                    }

                    // Freed IDs are reused first, in the order they were freed. If 2 and then 0
                    // are freed, the next two registrations get 2 and then 0.
                    int id = FindEmptyUserSlot();
                    if (id == -1) {
                        id = users.Count;
                    }

                    user = new ComUser(id, name, listener);
                    userMap.Add(lowerName, user);
                    // A reused ID overwrites its null slot. A new ID equals users.Count, so it is
                    // appended.
                    if (id < users.Count) {
                        users[id] = user;
                    } else {
                        users.Add(user);
                    }
                }
            }
            return user;
        }

        /// <summary>
        /// Unregisters a user from the system. A registered user is required to communicate in the system, and all
        /// values returned to it for the user (e.g. <see cref="ComChannel"/> instances).
        /// </summary>
        /// <param name="user">The user to unregister.</param>
        /// <returns>True if the user was unregistered; false if it was not registered.</returns>
        public static bool UnregisterUser(ComUser user) {
            // A null user throws NullReferenceException here.
            int id = user.ID;

            lock (users) {
                // A second unregistration, or one through a stale handle whose ID was reused,
                // finds the slot null or held by another user and returns false.
                if (id >= 0 && id < users.Count && users[id] == user) {
                    string lowerName = users[id].Name.ToLower();
                    users[id] = null;
                    lock (userMap) {
                        userMap.Remove(lowerName);
                    }

                    lock (channels) {
                        for (int i = 0; i < channels.Count; i++) {
                            // Leaving every channel stops further messages from reaching this
                            // user.
                            channels[i].RemoveUser(user);
                        }
                    }
                    lock (emptyUserSlots) {
                        // Queued only after all references are gone, so a new user never shares
                        // channels with the old one.
                        emptyUserSlots.Enqueue(id);
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds a user by its name, ignoring case.
        /// </summary>
        /// <param name="name">The name to search for.</param>
        /// <returns>The user with the given name, or null if no user by that name exists.</returns>
        public static ComUser FindUserByName(string name) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            string lowerName = name.ToLower();
            ComUser found;
            lock (userMap) {
                if (userMap.TryGetValue(lowerName, out found)) {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets all registered channels.
        /// </summary>
        /// <returns>An array of all registered channels.</returns>
        public static ComChannel[] GetAllChannels() {
            // Returns a copy of the current list.
            return channels.ToArray();
        }

        /// <summary>
        /// Finds a channel by a given name, ignoring case.
        /// </summary>
        /// <param name="channelName">The name of the channel to search for.</param>
        /// <returns>The channel with the given name, or null if no channel matching the name exists.</returns>
        public static ComChannel FindChannel(string channelName) {
            if (channelName == null) {
                throw new ArgumentNullException("channelName");
            }

            string lowerName = channelName.ToLower();
            ComChannel found;
            lock (channelMap) {
                if (channelMap.TryGetValue(lowerName, out found)) {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a channel of a given name, or creates it if it doesn't already exist.
        /// </summary>
        /// <param name="channelName">The name of the channel to search for and/or create.</param>
        /// <returns>The channel, found or created.</returns>
        public static ComChannel FindOrCreateChannel(string channelName) {
            if (channelName == null) {
                throw new ArgumentNullException("channelName");
            }

            string lowerName = channelName.ToLower();
            ComChannel existing;
            lock (channelMap) {
                if (channelMap.TryGetValue(lowerName, out existing)) {
                    return existing;
                }

                lock (channels) {
                    // Keeps the caller's casing for Name, while the map key is lowercase.
                    existing = new ComChannel(channelName);
                    channels.Add(existing);
                    channelMap.Add(lowerName, existing);
                    return existing;
                }
            }
        }

        /// <summary>
        /// Adds a user to listen to a channel of a given name.
        /// </summary>
        /// <param name="user">The user that is to listen.</param>
        /// <param name="channelName">The name of the channel to listen for.</param>
        /// <returns>True if the user was added as a listener; false if it was already listening.</returns>
        public static bool ListenToChannel(ComUser user, string channelName) {
            if (user == null) {
                throw new ArgumentNullException("user");
            }
            if (channelName == null) {
                throw new ArgumentNullException("channelName");
            }

            ComChannel channel = FindOrCreateChannel(channelName);
            return ListenToChannel(user, channel);
        }

        /// <summary>
        /// Adds a user to listen to the channel.
        /// </summary>
        /// <param name="user">The user that is to listen.</param>
        /// <param name="channel">The channel that the user is listening to.</param>
        /// <returns>True if the user was added to the channel's listeners, false if it was already listening.</returns>
        public static bool ListenToChannel(ComUser user, ComChannel channel) {
            if (user == null) {
                throw new ArgumentNullException("user");
            }
            if (channel == null) {
                throw new ArgumentNullException("channel");
            }
            return channel.AddUser(user);
        }

        /// <summary>
        /// Removes the user from listening to a given channel.
        /// </summary>
        /// <param name="user">The user that is to no longer listen.</param>
        /// <param name="channelName">The name of the channel that the user should no longer listen for.</param>
        /// <returns>True if the user was removed as a listener; false if it was not found in the channel.</returns>
        public static bool UnlistenToChannel(ComUser user, string channelName) {
            if (user == null) {
                throw new ArgumentNullException("user");
            }
            if (channelName == null) {
                throw new ArgumentNullException("channelName");
            }

            // Unlike listening, this never creates a channel. An unknown name returns false.
            ComChannel channel = FindChannel(channelName);
            return channel != null && UnlistenToChannel(user, channel);
        }

        /// <summary>
        /// Removes the user from listening to the channel.
        /// </summary>
        /// <param name="user">The user that is to no longer listen.</param>
        /// <param name="channel">The channel that the user should no longer listen for.</param>
        /// <returns>True if the user was removed as a listener; false if it was not found in the channel.</returns>
        public static bool UnlistenToChannel(ComUser user, ComChannel channel) {
            if (user == null) {
                throw new ArgumentNullException("user");
            }
            if (channel == null) {
                throw new ArgumentNullException("channel");
            }
            return channel.RemoveUser(user);
        }

        static int FindEmptyUserSlot() {
            lock (emptyUserSlots) {
                if (emptyUserSlots.Count > 0) {
                    return emptyUserSlots.Dequeue();
                }
            }

            // -1 tells RegisterUser that no slot is free, so it appends.
            return -1;
        }

        static void InitializeCommunicators() {
            foreach (Assembly assemb in AppDomain.CurrentDomain.GetAssemblies()) {
                try {
                    foreach (Type type in ReflectionHelper.GetAssemblyTypes(assemb)) {
                        // If it is abstract and sealed, it means it is static
                        if (type.IsAbstract && type.IsSealed) {
                            object[] attributes = type.GetCustomAttributes(typeof(CommunicationInitializerAttribute), false);
                            if (attributes.Length > 0) {
                                // A failing initializer is logged, and the scan moves on to the
                                // next type.
                                try {
                                    // Call class constructor
                                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                                } catch (Exception exp) {
                                    UnityEngine.Debug.LogException(exp);
                                }
                            }
                        }
                    }
                } catch (Exception exp) {
                    // An assembly whose types cannot be read is logged and skipped.
                    UnityEngine.Debug.LogError("Unable to collect types in assembly: " + assemb.FullName);
                    UnityEngine.Debug.LogException(exp);
                }
            }
        }
    }
}
