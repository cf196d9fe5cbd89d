/*
 * Names the three reflected member kinds: field, property and method.
 */
namespace CytaZa
{
    public enum ReflectionPortTypes
    {
        Field,
        Property,
        Method
    }
}
