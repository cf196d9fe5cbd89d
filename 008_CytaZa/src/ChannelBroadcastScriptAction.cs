using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// An action that broadcast a message in a channel.
	/// </summary>
	[ScriptNode("Actions/CytaZa/Channels/Channel Broadcast", "Broadcasts a message in a specified channel.", OldClassFullName = "CytaZa.ChannelSendMessageScriptAction")]
	sealed class ChannelBroadcastScriptAction : ScriptAction
	{
		/// <summary>
		/// The channel to broadcast to.
		/// </summary>
		[ScriptPort("channel", "The channel to broadcast to.")]
		[StrictString(true, true, false, false, false, ExtraCharacters = "_")]
		InputPort<ScriptChannel> channel = new InputPort<ScriptChannel>();

		/// <summary>
		/// The name of the message to broadcast.
		/// </summary>
		[ScriptPort("messageName", "The name of the message to broadcast.")]
		[StrictString(true, true, false, false, false, ExtraCharacters = "_")]
		InputPort<string> messageName = new InputPort<string>("OnMessage");

		/// <summary>
		/// The first argument.
		/// </summary>
		[ScriptPort("arg1", "The first argument.")]
		[AllowNull]
		InputPort<object> arg1 = new InputPort<object>();

		/// <summary>
		/// The second argument.
		/// </summary>
		[ScriptPort("arg2", "The second argument.")]
		[AllowNull]
		InputPort<object> arg2 = new InputPort<object>();

		/// <summary>
		/// The third argument.
		/// </summary>
		[ScriptPort("arg3", "The third argument.")]
		[AllowNull]
		InputPort<object> arg3 = new InputPort<object>();

		// Getters --------------------

		internal ScriptChannel ChannelValue
		{
			// Reads whatever the port currently resolves to, bound or default, each time it is
			// accessed.
			get { return channel.GetValue(); }
		}

		internal string MessageNameValue
		{
			get { return messageName.GetValue(); }
		}

		// Execution ------------------------------

		protected override void OnExecuted()
		{
			// A null channel skips the broadcast entirely, but the action still finishes below.
			var chan = channel.GetValue();
			if (chan != null)
			{
				var message = messageName.GetValue();
				var a1 = arg1.GetValue();
				var a2 = arg2.GetValue();
				var a3 = arg3.GetValue();

				// Null or empty message names are dropped silently rather than broadcast.
				if (!string.IsNullOrEmpty(message))
				{
					// Arguments go out as one three-slot array whenever any slot is set, so
					// receivers see nulls in the unset positions; with all three null the
					// argument-less overload is used instead.
					if (a1 != null || a2 != null || a3 != null)
					{
						chan.Broadcast(message, new object[] { a1, a2, a3 });
					}
					else
					{
						chan.Broadcast(message);
					}
				}
			}

			// Always reached, even when nothing was sent, so the action never stalls waiting on a
			// missing channel or message.
			SetAsDone();
		}
	}
}
