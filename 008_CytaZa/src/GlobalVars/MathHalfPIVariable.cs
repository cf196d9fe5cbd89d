/*
 * Read-only float global "Math.HalfPI"; the empty setter discards writes.
 */
using System;
using UnityEngine;


namespace CytaZa.GlobalVars
{
    public class MathHalfPIVariable : GlobalScriptVariable<float>
    {
        /// <summary>
        /// Mathf.PI is a const, so this quotient is folded at compile time.
        /// </summary>
        private const float HalfPI = Mathf.PI / 2;

        public override float Value
        {
            get { return HalfPI; }
            set { }
        }


        private MathHalfPIVariable() : base("Math.HalfPI")
        {
        }
    }
}
