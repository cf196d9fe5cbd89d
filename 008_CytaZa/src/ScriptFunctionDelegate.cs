/*
 * Callback signature that receives a ScriptFunction and returns nothing.
 */
namespace CytaZa
{
    public delegate void ScriptFunctionDelegate(ScriptFunction func);
}
