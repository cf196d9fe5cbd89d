/*
 * Checks CalmCentral channel messaging with Listener components that join "TestChannel" under
 * their GameObject's name and record each message they receive. The tests cover who hears a
 * broadcast, members that leave or are disabled while one is being delivered, IDs handed out again
 * after a user unregisters, and names refused while another user holds them.
 */
using System.Collections.Generic;
using CalmCentral;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CalmCentralTests : Scene
    {
        public class Listener : ComBehaviour
        {
            /// <summary>
            /// Each entry is the sender, the ID or name, and the arguments joined by commas. A
            /// broadcast of 7, "x", 1 from a gives "a:7:x,1", and one with no arguments gives
            /// "s:1:".
            /// </summary>
            public readonly List<string> Received = new List<string>();
            protected override string[] ListenChannels { get { return new[] { "TestChannel" }; } }
            /// <summary>
            /// The user name is the GameObject's name, which is how the name tests make two
            /// components collide.
            /// </summary>
            protected override string ComName { get { return gameObject.name; } }
            public override void OnComMessageReceived(ComChannel channel, ComUser sender, int messageID, object[] args)
            { Received.Add(sender.Name + ":" + messageID + ":" + string.Join(",", args)); }
            public override void OnComMessageReceived(ComChannel channel, ComUser sender, string messageName, object[] args)
            { Received.Add(sender.Name + ":" + messageName + ":" + string.Join(",", args)); }
        }

        [Fact]
        public void BroadcastReachesOtherMembersButNotTheSender()
        {
            Listener a = new GameObject("a").AddComponent<Listener>();
            Listener b = new GameObject("b").AddComponent<Listener>();
            Listener c = new GameObject("c").AddComponent<Listener>();

            a.Broadcast("TestChannel", 7, "x", 1);
            a.Broadcast("TestChannel", "hello", 2);

            // The sender hears neither broadcast. b and c each get both, the int ID through one
            // overload and the name through the other.
            Assert.Empty(a.Received);
            Assert.Equal(new[] { "a:7:x,1", "a:hello:2" }, b.Received);
            Assert.Equal(b.Received, c.Received);
        }

        public class Leaver : Listener
        {
            public Behaviour DisableOnMessage;
            public override void OnComMessageReceived(ComChannel channel, ComUser sender, int messageID, object[] args)
            {
                base.OnComMessageReceived(channel, sender, messageID, args);
                // Reacts to the first message either by disabling DisableOnMessage or, when that
                // is null, by leaving the channel, so a Leaver of the second kind hears only one
                // message.
                if (DisableOnMessage != null) DisableOnMessage.enabled = false; else UnlistenToChannel(channel);
            }
        }

        [Fact]
        public void MemberLeavingDuringBroadcastSkipsNoOtherAndHearsNoMore()
        {
            Listener s = new GameObject("s").AddComponent<Listener>();
            Leaver a = new GameObject("a").AddComponent<Leaver>();
            Listener b = new GameObject("b").AddComponent<Listener>();
            s.Broadcast("TestChannel", 1);
            s.Broadcast("TestChannel", 2);
            // a left while message 1 was being delivered, yet b, added after it, still got both 1
            // and 2.
            Assert.Equal(new[] { "s:1:" }, a.Received);
            Assert.Equal(new[] { "s:1:", "s:2:" }, b.Received);

            // A later member disabled during the broadcast does not get it.
            Leaver c = new GameObject("c").AddComponent<Leaver>();
            Listener d = new GameObject("d").AddComponent<Listener>();
            // c disables d while message 3 is being delivered, and d, added after c, is expected
            // to miss it.
            c.DisableOnMessage = d;
            s.Broadcast("TestChannel", 3);
            Assert.Empty(d.Received);
        }

        [Fact]
        public void UnregisteringAStaleUserLeavesTheUserThatReusedItsId()
        {
            ComUser old = Communicator.RegisterUser("stale", null);
            Assert.True(Communicator.UnregisterUser(old));
            List<ComUser> fresh = new List<ComUser>();
            // Registers users until one is given old's freed ID.
            do fresh.Add(Communicator.RegisterUser("fresh" + fresh.Count, null)); while (fresh[fresh.Count - 1].ID != old.ID);
            ComUser reused = fresh[fresh.Count - 1];
            // old's ID now belongs to reused, so unregistering the stale handle must fail and
            // leave reused findable.
            Assert.False(Communicator.UnregisterUser(old));
            Assert.Same(reused, Communicator.FindUserByName(reused.Name));
            foreach (ComUser u in fresh) Assert.True(Communicator.UnregisterUser(u));
        }

        [Fact]
        public void TakenNameIsRefusedAndFreedOnDisable()
        {
            Listener first = new GameObject("same").AddComponent<Listener>();
            // This is the same name apart from case, so second is refused and logs this message.
            Listener second = new GameObject("SAME").AddComponent<Listener>();
            Assert.Contains("Unable to register us as a user in the CalmCentral communication system.", Log);

            Listener other = new GameObject("other").AddComponent<Listener>();
            second.Broadcast("TestChannel", 1);
            Assert.Empty(other.Received);

            Object.Destroy(first.gameObject);
            // The destroy is deferred, as in Unity, so the frame is ended before the name is
            // reused.
            Player.EndFrame();
            Listener third = new GameObject("same").AddComponent<Listener>();
            third.Broadcast("TestChannel", 2);
            Assert.Equal(new[] { "same:2:" }, other.Received);
            // The lookup ignores case too: "Same" finds third's "same".
            Assert.NotNull(Communicator.FindUserByName("Same"));
        }
    }
}
