/*
 * Subscribes to a script channel for one message name and, on each message, publishes up to three
 * typed arguments and the raw array before firing its trigger. The channel and name are captured
 * at stage init and the same pair is removed at deinit, so OnInit(true) must run before OnDeinit
 * for the listener to be removed. OnModified retypes the three dynamic outputs to the chosen
 * argument types, and OnMessageReceived filters each argument by that same type.
 */
using System;

namespace CytaZa
{
	/// <summary>
	/// A script event for channel messages.
	/// </summary>
	[ScriptNode("Events/CytaZa/Channel Message Event", "An event that occurs when a message is received in a specified channel.")]
	sealed class ChannelMessageScriptEvent : ScriptEvent, IChannelListener
	{
		[StrictString(true, true, false, false, false, ExtraCharacters="_")]
		[ScriptPort("channel", "The channel to subscribe to.")]
		private InputPort<ScriptChannel> channel = new InputPort<ScriptChannel>();
		[ScriptPort("messageName", "The message name to listen for.")]
		[StrictString(true, true, false, false, false, ExtraCharacters="_")]
		private InputPort<string> messageName = new InputPort<string>("OnMessage");
		
		[AllowNull]
		[ScriptPort("arg1Type", "The type of the first argument.")]
		private InputPort<Type> arg1Type = new InputPort<Type>();
		[AllowNull]
		[ScriptPort("arg2Type", "The type of the second argument.")]
		private InputPort<Type> arg2Type = new InputPort<Type>();
		[AllowNull]
		[ScriptPort("arg3Type", "The type of the third argument.")]
		private InputPort<Type> arg3Type = new InputPort<Type>();
		
		[ScriptPort("arg1", "The first argument.")]
		private DynamicOutputPort arg1 = new DynamicOutputPort();
		[ScriptPort("arg2", "The second argument.")]
		private DynamicOutputPort arg2 = new DynamicOutputPort();
		[ScriptPort("arg3", "The third argument.")]
		private DynamicOutputPort arg3 = new DynamicOutputPort();

		[ScriptPort("args", "The argument array.")]
		private OutputPort<object[]> args = new OutputPort<object[]>();

		/// <summary>
		/// Holds the channel actually subscribed to, so deinit removes the listener from it even if
		/// the channel input has changed since.
		/// </summary>
		private ScriptChannel subscribedChannel;
		private string subscribedMessageName;

		internal ScriptChannel ChannelValue
		{ get { return this.channel.GetValue(); } }
		internal string MessageNameValue
		{ get { return this.messageName.GetValue(); } }
		
		protected override void OnInit(bool stage)
		{
			base.OnInit(stage);

			if(stage)
			{
				this.subscribedChannel = this.channel.GetValue();
				this.subscribedMessageName = this.messageName.GetValue();
				if(this.subscribedChannel != null)
				{
					if(!string.IsNullOrEmpty(this.subscribedMessageName))
						this.subscribedChannel.AddListener(this, this.subscribedMessageName);
					else
					{
						// Cleared so OnDeinit skips RemoveListener for a listener that was never
						// added.
						this.subscribedMessageName = null;
						this.LogError("ChannelMessageScriptEvent needs message name set.");
					}
				}
			}
			else
			{
				// Non-stage init only resets the record; it never subscribes.
				this.subscribedChannel = null;
				this.subscribedMessageName = null;
			}
		}

		protected override void OnDeinit(bool stage)
		{
			if(this.subscribedChannel != null)
			{
				if(this.subscribedMessageName != null)
				{
					this.subscribedChannel.RemoveListener(this, this.subscribedMessageName);
					this.subscribedMessageName = null;
				}
				this.subscribedChannel = null;
			}

			base.OnDeinit(stage);
		}

		protected override void OnModified()
		{
			Type arg1Type = this.arg1Type.GetValue();
			Type arg2Type = this.arg2Type.GetValue();
			Type arg3Type = this.arg3Type.GetValue();

			// A null type falls back to object, so the port accepts any value.
			this.arg1.ChangeType(arg1Type != null ? arg1Type : typeof(object));
			this.arg2.ChangeType(arg2Type != null ? arg2Type : typeof(object));
			this.arg3.ChangeType(arg3Type != null ? arg3Type : typeof(object));
		}

		public void OnMessageReceived(ScriptChannel channel, string messageName, object[] args)
		{
			Type arg1Type = this.arg1Type.GetValue();
			Type arg2Type = this.arg2Type.GetValue();
			Type arg3Type = this.arg3Type.GetValue();

			if(arg1Type == null)
				arg1Type = typeof(object);
			if(arg2Type == null)
				arg2Type = typeof(object);
			if(arg3Type == null)
				arg3Type = typeof(object);

			// Each slot is filled only if the array is long enough and its element is non-null and
			// assignable to the slot's type; otherwise the slot is set to null. Example: types
			// int, object, object with args {5, "x"} give arg1 5, arg2 "x", arg3 null.
			if(arg1Type != null && args != null && args.Length > 0 && args[0] != null && arg1Type.IsAssignableFrom(args[0].GetType()))
				this.arg1.Value = args[0];
			else
				this.arg1.Value = null;

			if(arg2Type != null && args != null && args.Length > 1 && args[1] != null && arg2Type.IsAssignableFrom(args[1].GetType()))
				this.arg2.Value = args[1];
			else
				this.arg2.Value = null;

			if(arg3Type != null && args != null && args.Length > 2 && args[2] != null && arg3Type.IsAssignableFrom(args[2].GetType()))
				this.arg3.Value = args[2];
			else
				this.arg3.Value = null;

			// The whole array is published unfiltered, so elements past the third or of the wrong
			// type can still be read from it.
			this.args.Value = args;
			this.OnEventOccured();
		}
	}
}
