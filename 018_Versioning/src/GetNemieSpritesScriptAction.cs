using CytaZa;

/// <summary>
/// A script action that gets Nemie sprites for a text.
/// </summary>
[ScriptNode("Actions/Story/Get Nemie Sprites", "Returns all sprites for a specific text.")]
public class GetNemieSpritesScriptAction : ScriptAction
{
    /// <summary>
    /// The text.
    /// </summary>
    [ScriptPort("text", "The text.")]
    private InputPort<string> text = new InputPort<string>();

    /// <summary>
    /// If filled (otherwise empty).
    /// </summary>
    [ScriptPort("filled", "If filled (otherwise empty).")]
    private InputPort<bool> filled = new InputPort<bool>(true);

    /// <summary>
    /// If duplicates are allowed.
    /// </summary>
    [ScriptPort("allowDuplicates", "If duplicates are allowed.")]
    private InputPort<bool> allowDuplicates = new InputPort<bool>(false);

    /// <summary>
    /// If sprites are sorted by letter.
    /// </summary>
    [ScriptPort("sorted", "If the sprites are sorted by letter.")]
    private InputPort<bool> sorted = new InputPort<bool>(true);

    /// <summary>
    /// The output sprites.
    /// </summary>
    [ScriptPort("sprites", "The output sprite array.")]
    private OutputPort<UnityEngine.Sprite[]> sprites = new OutputPort<UnityEngine.Sprite[]>();

    /// <summary>
    /// Gets called when the action is executed.
    /// </summary>
    protected override void OnExecuted()
    {
        // get the text
        string text = this.text.GetValue();
        // Defaults are filled images, no duplicates, and sorted output.
        bool filled = this.filled.GetValue();
        bool allowDuplicates = this.allowDuplicates.GetValue();
        bool sorted = this.sorted.GetValue();

        // get nemie database
        NemieDatabase nemieDB = NemieSystem.NemieDB;

        // A missing database or null text sets the output to null, not an empty array. Empty text
        // gives an empty array.
        if (nemieDB != null && text != null)
        {
            // get sprite list
            System.Collections.Generic.List<UnityEngine.Sprite> spriteList = new System.Collections.Generic.List<UnityEngine.Sprite>();

            // get all indexes
            System.Collections.Generic.List<char> indexList = new System.Collections.Generic.List<char>();

            for (int i = 0; i < text.Length; i++)
            {
                // Only A–Z survive after upper-casing; digits, spaces and other letters are
                // dropped.
                char index = char.ToUpper(text[i]);
                if (index >= 'A' && index <= 'Z')
                {
                    // With duplicates off, "Bab" gives B, A. With them on, it gives B, A, B.
                    if (allowDuplicates || !indexList.Contains(index))
                    {
                        indexList.Add(index);
                    }
                }
            }

            // Sorting turns those into A, B and A, B, B. Without it, text order is kept.
            if (sorted)
            {
                // sort them
                indexList.Sort((char x, char y) =>
                {
                    return x.CompareTo(y);
                });
            }

            for (int i = 0; i < indexList.Count; i++)
            {
                char index = indexList[i];
                
                // 'A' maps to 0 through 'Z' at 25, so NemieTypes must keep that order.
                NemieTypes nemieType = (NemieTypes)(index - 'A');
                UnityEngine.Sprite sprite;

                if (filled)
                {
                    sprite = nemieDB.GetFilledSprite(nemieType);
                }
                else
                {
                    sprite = nemieDB.GetEmptySprite(nemieType);
                }

                spriteList.Add(sprite);
            }

            this.sprites.Value = spriteList.ToArray();
        }
        else
        {
            this.sprites.Value = null;
        }

        // done
        SetAsDone();
    }
}
