/*
 * Read-only float global "Math.Rad2Deg" returning Mathf.Rad2Deg; the empty setter discards writes.
 */
using System;


namespace CytaZa.GlobalVars
{
    public class MathRad2DegVariable : GlobalScriptVariable<float>
    {
        public override float Value
        {
            get { return UnityEngine.Mathf.Rad2Deg; }
            set { }
        }


        private MathRad2DegVariable() : base("Math.Rad2Deg")
        {
        }
    }
}
