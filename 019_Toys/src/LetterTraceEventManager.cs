/*
 * Declares the receiver contract for letter-trace events and the Letters enum that names the
 * letter a LetterTraceEventData carries.
 */
namespace Toys {
    public interface ILetterTraceEventReceiver {
        string ReceiverName { get; }
        /// <summary>
        /// Because consumeEvent is an out parameter, every implementation must assign it before
        /// returning.
        /// </summary>
        void OnLetterTraced(LetterTraceEventData traceData, out bool consumeEvent);
    }

    /// <summary>
    /// Values are implicit and sequential: LOWER_A through LOWER_Z are 0 to 25, and UPPER_A through
    /// UPPER_Z are 26 to 51. The two cases of a letter are therefore 26 apart, e.g. LOWER_C is 2
    /// and UPPER_C is 28.
    /// </summary>
    public enum Letters {
        LOWER_A,
        LOWER_B,
        LOWER_C,
        LOWER_D,
        LOWER_E,
        LOWER_F,
        LOWER_G,
        LOWER_H,
        LOWER_I,
        LOWER_J,
        LOWER_K,
        LOWER_L,
        LOWER_M,
        LOWER_N,
        LOWER_O,
        LOWER_P,
        LOWER_Q,
        LOWER_R,
        LOWER_S,
        LOWER_T,
        LOWER_U,
        LOWER_V,
        LOWER_W,
        LOWER_X,
        LOWER_Y,
        LOWER_Z,
        UPPER_A,
        UPPER_B,
        UPPER_C,
        UPPER_D,
        UPPER_E,
        UPPER_F,
        UPPER_G,
        UPPER_H,
        UPPER_I,
        UPPER_J,
        UPPER_K,
        UPPER_L,
        UPPER_M,
        UPPER_N,
        UPPER_O,
        UPPER_P,
        UPPER_Q,
        UPPER_R,
        UPPER_S,
        UPPER_T,
        UPPER_U,
        UPPER_V,
        UPPER_W,
        UPPER_X,
        UPPER_Y,
        UPPER_Z
    }
}
