/*
 * Read-only float global "Math.Deg2Rad" returning Mathf.Deg2Rad; the empty setter discards writes.
 */
using System;


namespace CytaZa.GlobalVars
{
    public class MathDeg2RadVariable : GlobalScriptVariable<float>
    {
        public override float Value
        {
            get { return UnityEngine.Mathf.Deg2Rad; }
            set { }
        }


        private MathDeg2RadVariable() : base("Math.Deg2Rad")
        {
        }
    }
}
