/*
 * Copies a ground mover's bouncyness into a float output port and marks the action done within the
 * same execution, with no state kept between runs.
 */
using CytaZa;
using Movement.Components;

namespace Movement.ScriptingNodes
{
    /// <summary>
    /// Gets the ground mover bouncyness.
    /// </summary>
    [ScriptNode("Actions/Movement/Ground Mover/Get/Get GroundMover Bouncyness", "Gets the bouncyness of a ground mover.")]
    public sealed class GetGroundMoverBouncyness : ScriptAction
    {
        [ScriptPort("groundMover", "The ground mover.")]
        InputPort<GroundMover> groundMover = new InputPort<GroundMover>();

        [ScriptPort("bouncyness", "The bouncyness of the ground mover.")]
        OutputPort<float> bouncyness = new OutputPort<float>();

        protected override void OnExecuted()
        {
            var mover = groundMover.GetValue();

            if (mover != null)
            {
                bouncyness.Value = mover.Bouncyness;
            }
            else
            {
                // Without a mover the output is 0, so downstream nodes cannot tell a missing mover
                // from one whose bouncyness is 0.
                bouncyness.Value = 0;
            }

            SetAsDone();
        }
    }
}
