/*
 * Callback signature that receives a ScriptLibrary and returns nothing.
 */
namespace CytaZa
{
    public delegate void LibraryDelegate(ScriptLibrary library);
}
