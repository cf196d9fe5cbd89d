/*
 * Read-only global "Camera.main"; each read asks Unity again, and the empty setter discards
 * writes.
 */
using UnityEngine;


namespace CytaZa.GlobalVars
{
    public class CameraMainVariable : GlobalScriptVariable<Camera>
    {
        public override Camera Value
        {
            get { return Camera.main; }
            set { }
        }


        private CameraMainVariable() : base("Camera.main")
        {
        }
    }
}
