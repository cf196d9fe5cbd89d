using UnityEngine;

namespace CytaZa
{
    /// <summary>
    /// Implement this on monobehavior, to have custom actor own-eq functionality.
    /// The ActorObject should internally use the callbacks, inside of the 'ActorConnect'
    /// and 'ActorDisconnect' methods.
    /// 
    /// Use as reciever for, 'SendEvent'
    /// </summary>
    public interface IActorLink
    {
        /// <summary>
        /// Name to associate this actor with, when sending far-away-event messages
        /// </summary>
        string ActorName { get; }

        /// <summary>
        /// Gameobject if it is a monobehavior.
        /// Return null if the actor is not a monobehavior
        /// </summary>
        GameObject ActorObject { get; }

        /// <summary>
        /// Called when the actor is bound to this link; ActorDisconnect is its counterpart.
        /// </summary>
        void ActorConnect(ScriptActor actor);

        void ActorDisconnect(ScriptActor actor);

        void SendEvent(string eventName);

        /// <summary>
        /// The bool result lets the caller tell whether the event was handled.
        /// </summary>
        bool SendEvent(string eventName, object argument);

        bool SendEvent(string eventName, int argumentInt, float argumentFloat, object argumentRaw);
    }
}
