using UnityEngine;

namespace CytaZa
{
    /// <summary>
    /// Implemented by monoscripts, for std events
    /// </summary>
    public interface IScriptExecutor
    {
        /// <summary>
        /// Triggers are queued, not run on the spot, so ordering follows the executor's queue.
        /// </summary>
        void AddTriggerToQueue(TriggerPort trigger);        
    }
}
