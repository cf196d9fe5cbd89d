using CytaZa;

/// <summary>
/// A script action that sets the movement areas for a nemie spawner.
/// </summary>
[ScriptNode("Actions/Story/Set Spawner Area #2", "Changes the nemie movement area for a nemie spawner.")]
public class SpawnerSetAreaScriptAction2 : ScriptAction
{
    /// <summary>
    /// The nemie spawner.
    /// </summary>
    [ScriptPort("nemieSpawner", "The nemie spawner.")]
    private InputPort<NemieSpawner> nemieSpawner = new InputPort<NemieSpawner>();

    /// <summary>
    /// The movement areas.
    /// </summary>
    [ScriptPort("movementAreas", "The new movement areas.")]
    private ArrayInputPort<NemieMovementArea> movementAreas = new ArrayInputPort<NemieMovementArea>();

    /// <summary>
    /// Gets called when the action is executed.
    /// </summary>
    protected override void OnExecuted()
    {
        // get objects
        NemieSpawner nemieSpawner = this.nemieSpawner.GetValue();
        // A null array leaves the spawner unchanged. An empty array is assigned as given.
        NemieMovementArea[] movementAreas = this.movementAreas.GetValue();

        // The array from the port is assigned directly, replacing any previous areas.
        if (nemieSpawner != null && movementAreas != null)
        {
            // set areas
            nemieSpawner.MovementAreas = movementAreas;
        }

        // done
        SetAsDone();
    }
}
