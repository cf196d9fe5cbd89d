using CytaZa;

/// <summary>
/// A script action that gets prompted for a story.
/// </summary>
[ScriptNode("Actions/Story/Story Prompt", "Displays a story prompt.")]
public class StoryPromptScriptAction : ScriptAction
{
    /// <summary>
    /// The text ID for prompting.
    /// </summary>
    [ScriptPort("textID", "The text ID for prompting.")]
    private InputPort<string> textID = new InputPort<string>();

    /// <summary>
    /// Gets called when the action is executed.
    /// </summary>
    protected override void OnExecuted()
    {
        // prompt
        string textID = this.textID.GetValue();

        // An empty ID or a prompt that cannot start finishes the action immediately instead of
        // waiting.
        if (!string.IsNullOrEmpty(textID))
        {
            if (!NemieSystem.PromptForWord(textID))
            {
                SetAsDone();
            }
        }
        else
        {
            SetAsDone();
        }
    }

    /// <summary>
    /// Updates the node.
    /// </summary>
    /// <param name="dt">The delta time.</param>
    public override void Update(float dt)
    {
        // Otherwise the action stays active until the prompt reports it has finished.
        if (NemieSystem.IsFinishedWithPrompt)
        {
            SetAsDone();
        }
    }
}
