/*
 * Output-side counterpart whose single method refreshes its linked port.
 */
using UnityEngine;

namespace CytaZa
{
    public interface IOutputLinkedPort
    {
        void UpdateLinkedPort();
    }
}
