using CytaZa;

/// <summary>
/// A script action that sets the auto collection for stories.
/// </summary>
[ScriptNode("Actions/Story/Story Auto Collect", "Auto collection for stories.")]
public class StoryAutoCollectScriptAction : ScriptAction
{
    /// <summary>
    /// If auto collecting nemies.
    /// </summary>
    [ScriptPort("nemies", "If auto collecting nemies.")]
    private InputPort<bool> nemies = new InputPort<bool>(true);

    /// <summary>
    /// If auto collecting spawners.
    /// </summary>
    [ScriptPort("spawners", "If auto collecting spawners.")]
    private InputPort<bool> spawners = new InputPort<bool>();

    /// <summary>
    /// Gets called when the action is executed.
    /// </summary>
    protected override void OnExecuted()
    {
        // Nemies default to on and spawners to off, since spawners has no explicit default.
        bool nemies = this.nemies.GetValue();
        bool spawners = this.spawners.GetValue();
        
        // Nemies are always collected before spawners when both are on.
        if (nemies)
        {
            NemieSystem.AutoCollectNemies();
        }

        if (spawners)
        {
            NemieSystem.AutoCollectSpawners();
        }

        // done
        SetAsDone();
    }
}
