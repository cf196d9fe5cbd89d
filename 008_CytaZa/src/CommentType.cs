/*
 * Two comment kinds, None and Box; None is the default zero value.
 */
namespace CytaZa
{
    public enum CommentType
    {
        None,
        Box
    }
}
