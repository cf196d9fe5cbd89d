// The UI part of the scene (--ui): an event system and a canvas holding a label, an image, two buttons, a
// scrollbar, two toggles in a group and an input field, with the localized label, sign and flag; each
// script gets the objects whose names it declares as public variables, as the scene's inspector holds them.
using System.Collections.Generic;
using System.Linq;
using Localization.Behaviours;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class UIScene
{
    static readonly List<Component> objects = new List<Component>();

    static T Add<T>(string name, Transform parent, float x = 0f, float y = 0f) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent);
        go.transform.localPosition = new Vector3(x, y, 0f);
        T component = go.AddComponent<T>();
        objects.Add(component);
        return component;
    }

    internal static void Build()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
        Transform canvas = Add<CanvasScaler>("canvas", null).transform;
        Text label = Add<Text>("label", canvas, 0f, 300f);
        Program.Set(label.gameObject.AddComponent<LocalizedUIText>(), "sourceText", "greeting");
        Add<Image>("image", canvas, 0f, 200f);
        Add<Selectable>("left", canvas, -200f, 0f);
        Add<Selectable>("right", canvas, 200f, 0f);
        Add<Scrollbar>("scrollbar", canvas, 0f, -400f);
        ToggleGroup group = Add<ToggleGroup>("toggles", canvas, 0f, -200f);
        Toggle a = Add<Toggle>("toggleA", group.transform, -100f, 0f), b = Add<Toggle>("toggleB", group.transform, 100f, 0f);
        a.group = b.group = group;
        a.isOn = true;
        InputField input = Add<InputField>("input", canvas, 0f, -300f);
        input.textComponent = Add<Text>("inputText", input.transform);

        GameObject sign = new GameObject("sign");
        objects.Add(sign.AddComponent<TextMesh>());
        sign.AddComponent<LocalizedTextMesh>().SourceText = "greeting";
        GameObject flag = new GameObject("flag");
        flag.SetActive(false);
        LocalizedSprite localized = flag.AddComponent<LocalizedSprite>();
        Program.Set(localized, "sprites", new[] { "en", "de" }.Select(code => new LocalizedSprite.LocalSprite { locale = code, sprite = Blank("flag-" + code) }).ToArray());
        Program.Set(localized, "defaultSprite", Blank("flag"));
        flag.SetActive(true);
        objects.Add(flag.GetComponent<SpriteRenderer>());
    }

    /// <summary>A blank placeholder sprite.</summary>
    static Sprite Blank(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
        sprite.name = name;
        return sprite;
    }

    /// <summary>Gives the script the objects it declares as variables by their names.</summary>
    internal static void Give(CytaZa.ScriptComponent component, string text)
    {
        Program.Set(component, "serializedProps", objects.Where(o => text.Contains("<variable name=\"" + o.name + "\""))
            .Select(o => new CytaZa.ScriptComponent.SerializedProperty(o.name, o)).ToArray());
    }
}
