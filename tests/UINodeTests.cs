/*
 * Drives UI component nodes end to end: each test builds Unity UI objects, hands them to Run as
 * public script variables, chains node blocks with Step and Print, and checks the components and
 * Log. Run wraps the blocks between an entry event with id 1 and an exit action, so block ids must
 * run on from 2 without gaps. Each Run adds a fresh script object, and Log is compared whole, so
 * two runs in one test append in order.
 */
using System.Linq;
using CytaZa;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class UINodeTests : Scene
    {
        /// <summary>A node block leading to the next id; properties are written with ' for " to keep them short.</summary>
        static string Step(int id, string type, params string[] props)
        {
            // Chains blocks by id: Step(2, ...) gets 'onFinished':'3', handing control to the
            // block one id higher, so the last block must point at the exit id Run adds.
            return Node(id, type, props.Append("'onFinished':'" + (id + 1) + "'").ToArray());
        }

        /// <summary>Runs the nodes (ids 2, 3, ...) in a ScriptComponent whose public variables get the objects, as a scene gives them.</summary>
        void Run(Component[] objects, params string[] nodes)
        {
            // Each object becomes a public library variable named after its GameObject and typed
            // by its runtime class, so var(label) matches the Text created as "label".
            string vars = string.Concat(objects.Select(o => "<variable name=\"" + o.name + "\" type=\"" + o.GetType().FullName + "\" public=\"1\">\n"));
            // The exit id is nodes.Length + 2: with three blocks at ids 2, 3 and 4 the exit is 5,
            // matching Print(4, ..., 5) in the label test.
            string text = "<script>\n<library>\n" + vars + "</library>\n<stage index=0 name=\"S\">\n" +
                "{\n\t\"id\":1,\n\t\"type\":\"CytaZa.StageEntrypointScriptEvent\",\n\t\"onEvent\":\"2\",\n\t\"position\":\"0,0\"\n}\n" + string.Concat(nodes) +
                "{\n\t\"id\":" + (nodes.Length + 2) + ",\n\t\"type\":\"CytaZa.StageExitScriptAction\",\n\t\"position\":\"0,0\"\n}\n</stage>\n</script>\n";
            GameObject go = new GameObject("ui");
            // The object stays inactive until the script and serialized properties are set, so the
            // component is not enabled with empty fields; two frames then pass before the asserts.
            go.SetActive(false);
            ScriptComponent component = go.AddComponent<ScriptComponent>();
            Set(component, "script", new ScriptBrowser { scriptAsset = new TextAsset(text) { name = "ui" } });
            Set(component, "serializedProps", objects.Select(o => new ScriptComponent.SerializedProperty(o.name, o)).ToArray());
            go.SetActive(true);
            Frames(2);
        }

        static T UI<T>(string name) where T : Component
        {
            // Adds a RectTransform first, giving every UI component a rect transform.
            return new GameObject(name, typeof(RectTransform)).AddComponent<T>();
        }

        [Fact]
        public void TextNodesSetAndReadTheLabel()
        {
            Text label = UI<Text>("label");
            Run(new Component[] { label }, Step(2, "TextSetText", "'text':var(label)", "'text_2':'Hi'"), Step(3, "TextGetText", "'text':var(label)"), Print(4, "link(3:result)", 5));
            Assert.Equal("Hi", label.text);
            Assert.Equal(new[] { "Hi" }, Log);
        }

        [Fact]
        public void ImageAndGraphicNodesSetFillAndColour()
        {
            Image image = UI<Image>("image");
            // The fill amount is set to 1.5 but read back as 1, since Image clamps fillAmount to
            // the 0 to 1 range; '1,0,0,1' reads back as Color.red.
            Run(new Component[] { image }, Step(2, "ImageSetFillAmount", "'image':var(image)", "'fillAmount':1.5"), Step(3, "ImageGetFillAmount", "'image':var(image)"),
                Print(4, "link(3:result)", 5), Step(5, "GraphicSetColor", "'graphic':var(image)", "'color':'1,0,0,1'"), Step(6, "GraphicGetColor", "'graphic':var(image)"), Print(7, "link(6:result)", 8));
            Assert.Equal(new[] { "1", Color.red.ToString() }, Log);
            Assert.Equal(Color.red, image.color);
        }

        [Fact]
        public void CanvasScalerNodesSetAndReadTheScale()
        {
            CanvasScaler scaler = UI<CanvasScaler>("scaler");
            Run(new Component[] { scaler }, Step(2, "CanvasScalerSetScaleFactor", "'canvasScaler':var(scaler)", "'scaleFactor':2"),
                Step(3, "CanvasScalerGetScaleFactor", "'canvasScaler':var(scaler)"), Print(4, "link(3:result)", 5));
            Assert.Equal(new[] { "2" }, Log);
        }

        [Fact]
        public void SelectableNodesFindNeighboursByPlaceAndByExplicitLinks()
        {
            // Only left and up are script variables; right and far are reached through navigation.
            // From left, right is found by position 200 units away, while up's explicit
            // selectOnRight sends it to far instead, so up stays interactable.
            Selectable left = UI<Selectable>("left"), right = UI<Selectable>("right"), up = UI<Selectable>("up"), far = UI<Selectable>("far");
            right.transform.position = new Vector3(200, 0, 0);
            far.transform.position = new Vector3(600, 0, 0);
            up.transform.position = new Vector3(0, 200, 0);
            up.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnRight = far };
            Run(new Component[] { left, up }, Step(2, "SelectableCallFindSelectableOnRight", "'selectable':var(left)"),
                Step(3, "SelectableSetInteractable", "'selectable':link(2:result)", "'interactable':false"),
                Step(4, "SelectableCallFindSelectableOnRight", "'selectable':var(up)"), Step(5, "SelectableSetInteractable", "'selectable':link(4:result)", "'interactable':false"));
            Assert.False(right.interactable);
            Assert.False(far.interactable);
            Assert.True(up.interactable);
        }

        [Fact]
        public void ScrollbarNodesSnapTheValueToSteps()
        {
            Scrollbar bar = UI<Scrollbar>("bar");
            float changed = -1f;
            bar.onValueChanged.AddListener(v => changed = v);
            // With five steps the allowed values are 0, 0.25, 0.5, 0.75 and 1, so 0.3 snaps to
            // 0.25, and the listener sees the snapped value.
            Run(new Component[] { bar }, Step(2, "ScrollbarSetNumberOfSteps", "'scrollbar':var(bar)", "'numberOfSteps':5"),
                Step(3, "ScrollbarSetValue", "'scrollbar':var(bar)", "'value':0.3"), Step(4, "ScrollbarGetValue", "'scrollbar':var(bar)"), Print(5, "link(4:result)", 6));
            Assert.Equal(new[] { "0.25" }, Log);
            Assert.Equal(0.25f, changed);
        }

        [Fact]
        public void ToggleNodesKeepOneToggleOnInAGroup()
        {
            ToggleGroup group = new GameObject("group").AddComponent<ToggleGroup>();
            Toggle a = UI<Toggle>("a"), b = UI<Toggle>("b");
            a.group = group;
            b.group = group;
            a.isOn = true;
            // Turning b on switches a off through the group, so a reads False; turning b off
            // afterwards is refused because the group keeps one toggle on.
            Run(new Component[] { a, b }, Step(2, "ToggleSetIsOn", "'toggle':var(b)", "'isOn':true"), Step(3, "ToggleGetIsOn", "'toggle':var(a)"), Print(4, "link(3:result)", 5),
                Step(5, "ToggleSetIsOn", "'toggle':var(b)", "'isOn':false"));
            Assert.Equal(new[] { "False" }, Log);
            Assert.True(b.isOn);
        }

        [Fact]
        public void InputFieldNodesValidateAndShowTheText()
        {
            InputField input = UI<InputField>("input");
            input.textComponent = UI<Text>("shown");
            // IntegerNumber content drops the letters from '-1a2b3', keeping the sign and digits,
            // and the shown Text gets the same -123.
            Run(new Component[] { input }, Step(2, "InputFieldSetContentType", "'inputField':var(input)", "'contentType':IntegerNumber"),
                Step(3, "InputFieldSetText", "'inputField':var(input)", "'text':'-1a2b3'"), Step(4, "InputFieldGetText", "'inputField':var(input)"), Print(5, "link(4:result)", 6));
            Assert.Equal(new[] { "-123" }, Log);
            Assert.Equal("-123", input.textComponent.text);
        }

        [Fact]
        public void PointerOverUINodeTakesTheGraphicUnderThePointer()
        {
            new GameObject("events").AddComponent<EventSystem>();
            Image image = UI<Image>("image");
            image.transform.SetParent(UI<Canvas>("canvas").transform);
            // The first pointer position is expected over the image under the canvas and the
            // second not, giving True then False from two runs with no variables.
            Input.FeedPointer(new Vector3(30, -40, 0), false);
            Run(new Component[0], Step(2, "CalmUI.ScriptingNodes.IsPointerOverUIScriptAction"), Print(3, "link(2:result)", 4));
            Input.FeedPointer(new Vector3(30, -60, 0), false);
            Run(new Component[0], Step(2, "CalmUI.ScriptingNodes.IsPointerOverUIScriptAction"), Print(3, "link(2:result)", 4));
            Assert.Equal(new[] { "True", "False" }, Log);
        }
    }
}
