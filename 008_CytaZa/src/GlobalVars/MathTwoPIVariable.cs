/*
 * Read-only float global holding two pi, registered under the name "Math.PIx2"; the empty setter
 * discards writes.
 */
using System;


namespace CytaZa.GlobalVars
{
    public class MathTwoPIVariable : GlobalScriptVariable<float>
    {
        private const float TwoPI = UnityEngine.Mathf.PI * 2;

        public override float Value
        {
            get { return TwoPI; }
            set { }
        }


        private MathTwoPIVariable() : base("Math.PIx2")
        {
        }
    }
}
