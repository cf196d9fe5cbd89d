using CytaZa;

/// <summary>
/// A script action that sets story text parameters.
/// </summary>
[ScriptNode("Actions/Story/Story Set Parameter", "Sets a story text parameter.")]
public class StorySetParameterScriptAction : ScriptAction
{
    /// <summary>
    /// The parameter key.
    /// </summary>
    [ScriptPort("parameterKey", "The parameter key.")]
    private InputPort<string> parameterKey = new InputPort<string>("player");

    /// <summary>
    /// The parameter value.
    /// </summary>
    [ScriptPort("parameterValue", "The parameter value.")]
    private InputPort<string> parameterValue = new InputPort<string>(string.Empty);

    protected override void OnExecuted()
    {
        // The key defaults to "player"; an empty or null key sets nothing.
        string parameterKey = this.parameterKey.GetValue();
        string parameterValue = this.parameterValue.GetValue();

        if (!string.IsNullOrEmpty(parameterKey))
        {
            // A null value is stored as an empty string, so the parameter is never null.
            if (parameterValue == null)
            {
                parameterValue = string.Empty;
            }

            NemieSystem.SetStoryParameter(parameterKey, parameterValue);
        }

        SetAsDone();
    }
}
