/*
 * Read-only float global "Math.PI" returning Mathf.PI; the empty setter discards writes.
 */
using System;


namespace CytaZa.GlobalVars
{
    public class MathPIVariable : GlobalScriptVariable<float>
    {
        public override float Value
        {
            get { return UnityEngine.Mathf.PI; }
            set { }
        }


        private MathPIVariable() : base("Math.PI")
        {
        }
    }
}
