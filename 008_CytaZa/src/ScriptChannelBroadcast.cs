using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// Channel broadcast script component.
	/// </summary>
	[AddComponentMenu("CytaZa/Channel Broadcast")]
	public class ScriptChannelBroadcast : MonoBehaviour
	{
		[SerializeField]
		private string channelName = "channel";

		[SerializeField]
		private string messageName = "OnMessage";

		/// <summary>
		/// Broadcasts the message, with no arguments.
		/// </summary>
		public void BroadcastToChannel()
		{
			// A missing channel is silently ignored.
			ScriptChannel channel = ScriptChannel.Find(channelName);
			if (channel != null)
			{
				channel.Broadcast(messageName);
			}
		}

		/// <summary>
		/// Broadcasts the message, with an integer argument.
		/// </summary>
		public void BroadcastToChannel(int argument)
		{
			// This calls the private overload below, not Component.BroadcastMessage, because it
			// takes params object[].
			BroadcastMessage(argument);
		}

		/// <summary>
		/// Broadcasts the message, with an float argument.
		/// </summary>
		public void BroadcastToChannel(float argument)
		{
			BroadcastMessage(argument);
		}

		/// <summary>
		/// Broadcasts the message, with a string argument.
		/// </summary>
		public void BroadcastToChannel(string argument)
		{
			BroadcastMessage(argument);
		}

		/// <summary>
		/// Broadcasts the message, with multiple arguments, where mixed types are possible.
		/// </summary>
		public void BroadcastToChannel(object[] arguments)
		{
			// The array is passed as the args array itself, so each element becomes a separate
			// argument.
			BroadcastMessage(arguments);
		}

		private void BroadcastMessage(params object[] args)
		{
			ScriptChannel channel = ScriptChannel.Find(channelName);
			if (channel != null)
			{
				channel.Broadcast(messageName, args);
			}
		}
	}
}
