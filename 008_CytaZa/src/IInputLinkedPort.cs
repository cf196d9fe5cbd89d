/*
 * Input-side port contract whose single method refreshes its linked port.
 */
using UnityEngine;

namespace CytaZa
{
    public interface IInputLinkedPort
    {
        void UpdateLinkedPort();
    }
}
