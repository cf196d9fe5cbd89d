/*
 * Callback signature that receives a Script and returns nothing.
 */
namespace CytaZa
{
    public delegate void ScriptDelegate(Script script);
}
