/*
 * Builds a tree of named folders that hold items of type T. Three sealed subclasses use it for
 * actors, functions and variables; their roots have no parent and no name. Paths are split on "/",
 * and each segment is matched against the child dictionary by its lowercased name. Lookups are
 * therefore case-insensitive, while each folder keeps the casing it was created with. FindFolder,
 * FindOrCreateFolder, CollectItemsInFolder and RemoveFolder each take off the first segment and
 * recurse into the matching child. Items sit in a list, so duplicates are allowed and insertion
 * order is kept.
 */
using System.Collections.Generic;

namespace CytaZa
{
    public sealed class ActorScriptFolder : ScriptFolder<ScriptActor>
    {
        internal ActorScriptFolder() : base(null, null) { }
    }

    public sealed class FunctionScriptFolder : ScriptFolder<ScriptFunction>
    {
        internal FunctionScriptFolder() : base(null, null) { }
    }

    public sealed class VariableScriptFolder : ScriptFolder<IScriptVariable>
    {
        internal VariableScriptFolder() : base(null, null) { }
    }

    public class ScriptFolder<T>
    {
        /// <summary>
        /// Items held directly in this folder, not in its children.
        /// </summary>
        private List<T> items = new List<T>();
        /// <summary>
        /// Keyed by the child's lowercased name; the child itself keeps the original casing in its
        /// name field.
        /// </summary>
        private Dictionary<string, ScriptFolder<T>> folders = new Dictionary<string, ScriptFolder<T>>();

        private ScriptFolder<T> parent;
        private string name;
        private bool isOpen;

        public ScriptFolder<T> Parent
        {
            get { return parent; }
        }

        public string Name
        {
            get { return name; }
        }

        public string Path
        {
            get
            {
                // The root and its direct children report only their own name. Example: root >
                // "Math" > "Vector" gives "Math" and "Math/Vector", with no leading slash.
                return (parent == null || parent.parent == null) ? name : parent.Path + '/' + name;
            }
        }

        public bool IsOpen
        {
            get { return isOpen; }
            set { isOpen = value; }
        }

        public bool IsEmpty
        {
            // Checks only this level, so a folder whose only child is an empty folder is not
            // empty.
            get { return items.Count == 0 && folders.Count == 0; }
        }

        public int ItemCount
        {
            get { return items.Count; }
        }

        public IEnumerable<T> Items
        {
            get { return items; }
        }

        public int FolderCount
        {
            get { return folders.Count; }
        }

        public IEnumerable<ScriptFolder<T>> Folders
        {
            get { return folders.Values; }
        }

        internal ScriptFolder(ScriptFolder<T> parent, string name)
        {
            this.parent = parent;
            this.name = name;
        }

        /// <summary>
        /// Empties the whole subtree and detaches every child by clearing its parent. This folder
        /// stays attached to its own parent.
        /// </summary>
        public void Clean()
        {
            items.Clear();

            foreach (var kvpair in folders)
            {
                kvpair.Value.Clean();
                kvpair.Value.parent = null;
            }

            folders.Clear();
        }

        public void AddItem(T item)
        {
            items.Add(item);
        }

        /// <summary>
        /// A null or empty path adds to this folder. Otherwise, missing folders along the path are
        /// created first.
        /// </summary>
        public void AddItem(string path, T item)
        {
            if (!string.IsNullOrEmpty(path))
            {
                var folder = FindOrCreateFolder(path);
                folder.AddItem(item);
            }
            else
            {
                AddItem(item);
            }
        }

        public bool RemoveItem(T item)
        {
            return items.Remove(item);
        }

        /// <summary>
        /// Searches depth-first: first this folder's list, then each child in dictionary order. It
        /// stops after the first removal, so at most one occurrence is removed.
        /// </summary>
        public bool RemoveItemFromAny(T item)
        {
            if (items.Remove(item) == false)
            {
                var removed = false;

                foreach (var kvpair in folders)
                {
                    if (kvpair.Value.RemoveItemFromAny(item) == true)
                    {
                        removed = true;
                        break;
                    }
                }

                return removed;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty array when the path does not resolve to a folder.
        /// </summary>
        public T[] GetAllItemsInFolder(string path, bool includeChildren)
        {
            var itemList = new List<T>();

            CollectItemsInFolder(path, includeChildren, itemList);

            return itemList.ToArray();
        }

        /// <summary>
        /// A null path means this folder: it adds its items and, if includeChildren is set, those
        /// of every descendant. A non-null path is resolved one segment at a time. An empty string
        /// is looked up as a child name rather than meaning this folder.
        /// </summary>
        private void CollectItemsInFolder(string path, bool includeChildren, List<T> itemList)
        {
            if (path != null)
            {
                var index = path.IndexOf('/');

                if (index != -1)
                {
                    var childName = path.Substring(0, index);
                    path = path.Substring(index + 1);

                    ScriptFolder<T> childFolder;

                    var childFolderNameLower = childName.ToLower();

                    if (folders.TryGetValue(childFolderNameLower, out childFolder) == true)
                    {
                        childFolder.CollectItemsInFolder(path, includeChildren, itemList);
                        return;
                    }
                }
                else
                {
                    ScriptFolder<T> childFolder;

                    var childFolderNameLower = path.ToLower();

                    if (folders.TryGetValue(childFolderNameLower, out childFolder) == true)
                    {
                        childFolder.CollectItemsInFolder(null, includeChildren, itemList);
                        return;
                    }
                }
            }
            else
            {
                // Parent items come before child items, and children follow dictionary order.
                itemList.AddRange(items);

                if (includeChildren == true)
                {
                    foreach (var kvpair in folders)
                    {
                        kvpair.Value.CollectItemsInFolder(null, true, itemList);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves every segment but the last, then cleans the last folder and removes it from its
        /// parent. Returns false if any segment is missing.
        /// </summary>
        public bool RemoveFolder(string path)
        {
            var index = (path != null) ? path.IndexOf('/') : -1;

            if (index != -1)
            {
                var childName = path.Substring(0, index);
                path = path.Substring(index + 1);

                ScriptFolder<T> childFolder;

                var childFolderNameLower = childName.ToLower();

                if (folders.TryGetValue(childFolderNameLower, out childFolder) == true)
                {
                    return childFolder.RemoveFolder(path);
                }
            }
            else
            {
                ScriptFolder<T> childFolder;

                var childFolderNameLower = path.ToLower();

                if (folders.TryGetValue(childFolderNameLower, out childFolder) == true)
                {
                    childFolder.Clean();
                    folders.Remove(childFolderNameLower);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Null or empty returns this folder. A path with any missing segment returns null.
        /// </summary>
        public ScriptFolder<T> FindFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return this;
            }

            var index = path.IndexOf('/');

            if (index != -1)
            {
                var childName = path.Substring(0, index);
                path = path.Substring(index + 1);

                ScriptFolder<T> childFolder;

                var childFolderNameLower = childName.ToLower();

                if (folders.TryGetValue(childFolderNameLower, out childFolder) == true)
                {
                    return childFolder.FindFolder(path);
                }
            }
            else
            {
                ScriptFolder<T> childFolder;

                var childFolderNameLower = path.ToLower();

                if (folders.TryGetValue(childFolderNameLower, out childFolder) == true)
                {
                    return childFolder;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates each missing segment. A later path that differs only in case reuses the existing
        /// folder and keeps its first casing.
        /// </summary>
        public ScriptFolder<T> FindOrCreateFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return this;
            }

            var index = path.IndexOf('/');

            if (index != -1)
            {
                var childName = path.Substring(0, index);
                path = path.Substring(index + 1);

                ScriptFolder<T> childFolder;
                
                var childFolderNameLower = childName.ToLower();

                if (folders.TryGetValue(childFolderNameLower, out childFolder) == false)
                {
                    // The new child keeps the caller's casing as its name and is keyed by the
                    // lowercased form.
                    childFolder = new ScriptFolder<T>(this, childName);
                    folders.Add(childFolderNameLower, childFolder);
                }

                return childFolder.FindOrCreateFolder(path);
            }

            ScriptFolder<T> foundChildFolder;

            var foundChildFolderNameLower = path.ToLower();

            if (folders.TryGetValue(foundChildFolderNameLower, out foundChildFolder) == false)
            {
                foundChildFolder = new ScriptFolder<T>(this, path);
                folders.Add(foundChildFolderNameLower, foundChildFolder);
            }

            return foundChildFolder;
        }

        /// <summary>
        /// True for a null or empty path, because FindFolder returns this folder for those.
        /// </summary>
        public bool FolderExists(string path)
        {
            return FindFolder(path) != null;
        }
    }
}
