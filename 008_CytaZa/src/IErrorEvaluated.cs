namespace CytaZa
{
    /// <summary>
    /// Both methods report failure by returning true; the text is only a description and may be
    /// null.
    /// </summary>
    public interface IErrorEvaluated
    {
        /// <summary>
        /// Should return true (if failed). errorText can be null
        /// Call on start, once
        /// </summary>
        bool EvaluateErrors(out string errorText);

        /// <summary>
        /// Should return true (if failed). errorText can be null
        /// Call on start, once
        /// </summary>
        bool EvaluateWarnings(out string errorText);
    }
}
