/*
 * A Unity component that writes a value into a named script variable, held either in a script
 * library found by GUID or in a loaded script instance found by name. Awake parses the serialized
 * GUID string once. The public setters for int, bool, float, Transform and GameObject all pass
 * their value to one generic method. That method looks the variable up by name and type and
 * assigns it only if every lookup succeeds. Otherwise it does nothing.
 */
using System;
using UnityEngine;

namespace CytaZa
{
    [AddComponentMenu("CytaZa/Set Variable Value")]
    public class ScriptSetVariable : MonoBehaviour
    {
        [SerializeField]
        private bool isLibrary = false;
        [SerializeField]
        private string scriptInstanceName = "script";
        [SerializeField]
        private string guid = "";
        [SerializeField]
        private string variableName = "variable";

        /// <summary>
        /// Stays empty when the GUID string is empty or fails to parse, which makes every setter
        /// return without doing anything.
        /// </summary>
        [NonSerialized]
        private Guid parsedGuid = Guid.Empty;

        protected void Awake()
        {
            if(!string.IsNullOrEmpty(guid))
            {
                // A malformed string makes the Guid constructor throw; catching it leaves
                // parsedGuid empty.
                try
                {
                    parsedGuid = new Guid(guid);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                Debug.LogWarning("This ScriptSetVariable has not yet been setup!", this);
            }
        }

        public void SetIntValue(int value)
        {
            SetVariableValue(value);
        }

        public void SetBoolValue(bool value)
        {
            SetVariableValue(value);
        }

        public void SetFloatValue(float value)
        {
            SetVariableValue(value);
        }

        public void SetTransformValue(Transform value)
        {
            SetVariableValue(value);
        }

        public void SetGameObjValue(GameObject value)
        {
            SetVariableValue(value);
        }

        private void SetVariableValue<T>(T value)
        {
            if (parsedGuid == Guid.Empty)
            {
                return;
            }

            // Chooses how the GUID is used: as the library's identity, or as a check on the script
            // found by instance name.
            if(isLibrary)
            {
                ScriptLibrary library = ScriptManager.FindLibrary(parsedGuid);
                if(library != null)
                {
                    // The lookup uses T, so SetFloatValue asks for a ScriptVariable<float> named
                    // variableName.
                    ScriptVariable<T> existing = library.FindVariable<T>(variableName);
                    if(existing != null)
                    {
                        existing.Value = value;
                    }
                }
            }
            else
            {
                Script script = Script.FindScriptByName(scriptInstanceName);
                // A script with the right name but a different Guid is skipped, not updated.
                if(script != null && script.Guid == parsedGuid)
                {
                    // The same name-and-type lookup is used here, on the loaded script instance
                    // of that name made from the script with this GUID.
                    ScriptVariable<T> existing = script.FindVariable<T>(variableName);
                    if (existing != null)
                    {
                        existing.Value = value;
                    }
                }
            }
        }
    }
}
