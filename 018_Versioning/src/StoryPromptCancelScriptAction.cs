using CytaZa;

/// <summary>
/// A script action that cancels any active story prompt.
/// </summary>
[ScriptNode("Actions/Story/Cancel Story Prompt", "Cancels any active story prompt.")]
public class StoryPromptCancelScriptAction : ScriptAction
{
    /// <summary>
    /// If the cancelling is instant.
    /// </summary>
    [ScriptPort("instant", "If the cancelling is instant.")]
    private InputPort<bool> instant = new InputPort<bool>();

    /// <summary>
    /// Gets called when the action is executed.
    /// </summary>
    protected override void OnExecuted()
    {
        // prompt
        bool instant = this.instant.GetValue();

        // cancel prompt
        NemieSystem.CleanUp(instant);

        // done
        SetAsDone();
    }
}
