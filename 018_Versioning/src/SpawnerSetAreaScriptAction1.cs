using CytaZa;

/// <summary>
/// A script action that sets the movement area for a nemie spawner.
/// </summary>
[ScriptNode("Actions/Story/Set Spawner Area #1", "Changes the nemie movement area for a nemie spawner.")]
public class SpawnerSetAreaScriptAction1 : ScriptAction
{
    /// <summary>
    /// The nemie spawner.
    /// </summary>
    [ScriptPort("nemieSpawner", "The nemie spawner.")]
    private InputPort<NemieSpawner> nemieSpawner = new InputPort<NemieSpawner>();

    /// <summary>
    /// The movement area.
    /// </summary>
    [ScriptPort("movementArea", "The new movement area.")]
    private InputPort<NemieMovementArea> movementArea = new InputPort<NemieMovementArea>();

    /// <summary>
    /// Gets called when the action is executed.
    /// </summary>
    protected override void OnExecuted()
    {
        // get objects
        NemieSpawner nemieSpawner = this.nemieSpawner.GetValue();
        // Either input being null leaves the spawner's current areas unchanged.
        NemieMovementArea movementArea = this.movementArea.GetValue();

        // All previous areas are replaced by this single area.
        if (nemieSpawner != null && movementArea != null)
        {
            // set areas
            nemieSpawner.MovementAreas = new NemieMovementArea[] { movementArea };
        }

        // done
        SetAsDone();
    }
}
