/*
 * Display text, path and tooltip of a hierarchy entry, and moving it to a new path.
 */
using UnityEngine;

namespace CytaZa
{
    public interface IHierarchyItem
    {
        string HierarchyText { get; }
        string HierarchyPath { get; }
        string HierarchyTooltip { get; }

        void MoveInHierarchy(string newPath);
    }
}
