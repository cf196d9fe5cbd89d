/*
 * Records the chain of script nodes being executed as a growable stack. Push and Pop bracket
 * subroutine calls, and Copy snapshots another stack. ToString prints each node's source path,
 * innermost first.
 */
using System.Text;

namespace CytaZa {
    public class ScriptCallstack {
        private const int StackInitialSize = 32;

        /// <summary>
        /// How many subroutines constitutes to this callstack?
        /// </summary>
        public int StackSize { get { return stackIndex; } }

        private int stackIndex = 0;
        private ScriptNode[] nodeStack = new ScriptNode[StackInitialSize];

        internal ScriptCallstack() {

        }

        internal void Push(ScriptNode node) {
            // When the stack is full, capacity doubles: the 33rd push grows 32 slots to 64 and
            // copies the old entries across.
            if (nodeStack.Length <= stackIndex) {
                ScriptNode[] newNodeStack = new ScriptNode[nodeStack.Length << 1];
                for (int i = 0; i < nodeStack.Length; i++) {
                    newNodeStack[i] = nodeStack[i];
                }
                nodeStack = newNodeStack;
            }
            nodeStack[stackIndex++] = node;
        }

        /// <summary>
        /// Popping an empty stack does nothing, and popped or cleared slots keep their old
        /// references until they are overwritten.
        /// </summary>
        internal void Pop() {
            if (stackIndex > 0) {
                stackIndex--;
            }
        }

        internal void Clear() {
            stackIndex = 0;
        }

        internal void Copy(ScriptCallstack callstack) {
            if (callstack != null) {
                // Copy content from existing stack
                if (nodeStack.Length < callstack.stackIndex) {
                    // The new array gets one spare slot; any entries at or past stackIndex hold no
                    // meaningful data.
                    nodeStack = new ScriptNode[callstack.stackIndex + 1];
                }
                for (int i = 0; i < callstack.stackIndex; i++) {
                    nodeStack[i] = callstack.nodeStack[i];
                }
                stackIndex = callstack.stackIndex;
            }
            else {
                stackIndex = 0;
            }
        }

        /// <param name="optimized">Return reference to original stack if true.</param>
        public ScriptNode[] GetStack(bool optimized) {
            // The returned array can be longer than StackSize and hold stale entries past it, so
            // callers must bound their reads with StackSize.
            if (optimized) {
                return nodeStack;
            }
            ScriptNode[] array = new ScriptNode[stackIndex];
            for (int i = 0; i < stackIndex; i++) {
                array[i] = nodeStack[i];
            }
            return array;
        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder(stackIndex * 100);
            // Walks from the top down, so the most recently pushed node's path comes first, one
            // path per line.
            for (int i = stackIndex - 1; i >= 0; i--) {
                if (i < stackIndex - 1) {
                    sb.AppendLine();
                }
                var node = nodeStack[i];
                sb.Append(node.SourcePath);
            }
            return sb.ToString();
        }
    }
}
