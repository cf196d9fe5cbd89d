/*
 * Turns a string input into a T through a subclass's Parse and reports whether it worked.
 */
namespace CytaZa
{
  public abstract class ParseScriptAction<T> : ScriptAction
  {
    [ScriptPort("string", "The string to parse.")]
    InputPort<string> str = new InputPort<string>();

    [ScriptPort("successful", "If the parsing was successful.")]
    OutputPort<bool> successful = new OutputPort<bool>();

    [ScriptPort("result", "The parsed result.")]
    OutputPort<T> result = new OutputPort<T>();

    protected override void OnExecuted()
    {
      var s = this.str.GetValue();
      // Null or empty strings skip Parse and give false with default(T); otherwise result takes
      // whatever Parse wrote, even when Parse returns false.
      if (!string.IsNullOrEmpty(s))
      {
        T res;
        this.successful.Value = this.Parse(s, out res);
        this.result.Value = res;
      }
      else
      {
        this.successful.Value = false;
        this.result.Value = default(T);
      }

      this.SetAsDone();
    }

    protected abstract bool Parse(string str, out T result);
  }
}
