/*
 * Base for built-in globals: always global, with no path and not local, and read-only unless a
 * subclass overrides IsReadOnly.
 */
namespace CytaZa
{
    public abstract class GlobalScriptVariable<T> : ScriptVariable<T>
    {
        public override bool IsGlobal
        {
            get { return true; }
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }


        public GlobalScriptVariable(string variableName) : base(variableName, null, false)
        {
        }
    }
}
