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
            public readonly List<string> Received = new List<string>();
            protected override string[] ListenChannels { get { return new[] { "TestChannel" }; } }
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

            Assert.Empty(a.Received);
            Assert.Equal(new[] { "a:7:x,1", "a:hello:2" }, b.Received);
            Assert.Equal(b.Received, c.Received);
        }

        [Fact]
        public void TakenNameIsRefusedAndFreedOnDisable()
        {
            Listener first = new GameObject("same").AddComponent<Listener>();
            Listener second = new GameObject("SAME").AddComponent<Listener>();
            Assert.Contains("Unable to register us as a user in the CalmCentral communication system.", Log);

            Listener other = new GameObject("other").AddComponent<Listener>();
            second.Broadcast("TestChannel", 1);
            Assert.Empty(other.Received);

            Object.Destroy(first.gameObject);
            Player.EndFrame();
            Listener third = new GameObject("same").AddComponent<Listener>();
            third.Broadcast("TestChannel", 2);
            Assert.Equal(new[] { "same:2:" }, other.Received);
            Assert.NotNull(Communicator.FindUserByName("Same"));
        }
    }
}
