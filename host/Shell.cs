// The typed lines: what is on screen, click, type, set, wait.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Turns typed lines into reads and actions on the scene's shown objects, running frames after each
/// action so the game reacts.
/// </summary>
public static class Shell
{
    /// <summary>The scene's persistent value-changed listeners (fields, scrollbars; sliders call theirs), as the editor would wire them.</summary>
    public static readonly Dictionary<Component, Action> OnChange = new Dictionary<Component, Action>();

    public static string Run(string line)
    {
        // Splits at the first space only, so everything after the command stays together as the
        // argument.
        string[] parts = line.Trim().Split(new[] { ' ' }, 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "": return "";
            case "show": return Show();
            case "click": return Click(arg);
            case "type": return Type(arg);
            case "set": return Set(arg);
            // The seconds are parsed with the invariant culture, so "0.5" is read the same in any
            // locale.
            case "wait": Game.Frames(float.Parse(arg, CultureInfo.InvariantCulture)); return "ok";
            // "until" and "gone" both give up after 30 s of game time.
            case "until": return Until(arg, 30f) ? "ok" : "not shown: " + arg;
            case "tap": return BattleHost.Tap(arg);
            case "grid": return BattleHost.Grid();
            case "hex": return Scenes.HexLine(arg);
            case "drag": return Scenes.DragLine(arg);
            case "gone": return Until(arg, 30f, false) ? "ok" : "still shown: " + arg;
            default: return "unknown command: " + parts[0];
        }
    }

    /// <summary>
    /// Only objects active in the whole hierarchy count as shown, so anything under a hidden parent
    /// is skipped.
    /// </summary>
    static IEnumerable<GameObject> Shown => EngineLoop.AllObjects.Where(go => go.activeInHierarchy);

    public static string Label(GameObject go)
    {
        // Takes the first Text found on the object or its children, or "" when there is none.
        Text t = go.GetComponentInChildren<Text>();
        return t != null ? t.text : "";
    }

    public static string Show()
    {
        var sb = new StringBuilder();
        foreach (GameObject go in Shown)
        {
            var button = go.GetComponent<Button>();
            var field = go.GetComponent<InputField>();
            var slider = go.GetComponent<Slider>();
            var scroll = go.GetComponent<Scrollbar>();
            var image = go.GetComponent<Image>();
            var text = go.GetComponent<Text>();
            // Each object prints as only the first kind that matches, in this order: enabled
            // button, field, slider, scrollbar, image. An image prints only when its fill is below
            // 1, for example 0.35 as "0.35".
            if (button != null && button.enabled)
                sb.AppendLine("[button] " + go.name + ": " + Label(go) + (button.interactable ? "" : " (disabled)"));
            else if (field != null)
                sb.AppendLine("[field] " + go.name + ": " + field.text);
            else if (slider != null)
                sb.AppendLine("[bar] " + go.name + ": " + slider.value + "/" + slider.maxValue);
            else if (scroll != null)
                sb.AppendLine("[scroll] " + go.name + ": " + scroll.value);
            else if (image != null && image.enabled && image.fillAmount < 1f)
                sb.AppendLine("[bar] " + go.name + ": " + image.fillAmount.ToString("0.00"));
            // Texts inside a button or a field are skipped, since their owner's line already shows
            // them. GetComponentInParent also checks the object itself.
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text) && go.GetComponentInParent<Button>() == null && go.GetComponentInParent<InputField>() == null)
                sb.AppendLine("[text] " + go.name + ": " + text.text);
        }
        return sb.ToString().TrimEnd();
    }

    /// <summary>Finds a shown object with the component by its name, else by its label; "name#2" takes the second.</summary>
    public static T Find<T>(string key) where T : Component
    {
        int n = Nth(ref key);
        var all = Shown.Select(go => go.GetComponent<T>()).Where(c => c != null).ToList();
        var found = all.Where(c => c.gameObject.name == key).ToList();
        // Labels are tried only when no name matches exactly, and they are compared without regard
        // to case.
        if (found.Count == 0) found = all.Where(c => string.Equals(Label(c.gameObject), key, StringComparison.OrdinalIgnoreCase)).ToList();
        // Returns null when there are fewer matches than the number asked for, for example "OK#3"
        // with two OK buttons.
        return found.Count >= n ? found[n - 1] : null;
    }

    /// <summary>"name#N" (N from 1): cuts the number off the key and gives it; 1 for any other key.</summary>
    public static int Nth(ref string key)
    {
        int n, hash = key.LastIndexOf('#');
        // hash > 0 keeps "#2" as a whole key. "a#b" and "a#0" also give 1 and leave the key
        // unchanged.
        if (hash > 0 && int.TryParse(key.Substring(hash + 1), out n) && n > 0)
        {
            key = key.Substring(0, hash);
            return n;
        }
        return 1;
    }

    static string Click(string key)
    {
        Button b = Find<Button>(key);
        if (b == null) return "no button: " + key;
        if (!b.interactable) return "disabled: " + key;
        // Clicks through the button's pointer handler with fresh event data, then runs 0.1 s of
        // frames.
        b.OnPointerClick(new PointerEventData());
        Game.Frames(0.1f);
        return "ok";
    }

    static string Type(string arg)
    {
        // The first word names the field and the rest is the text. A line with no text empties the
        // field.
        string[] p = arg.Split(new[] { ' ' }, 2);
        InputField f = Find<InputField>(p[0]);
        if (f == null) return "no field: " + p[0];
        f.text = p.Length > 1 ? p[1] : "";
        // Every Text under the field is set to the new text as well, so Show and Label read the
        // typed value.
        foreach (Text t in f.GetComponentsInChildren<Text>()) t.text = f.text;
        if (OnChange.TryGetValue(f, out Action a)) a();
        Game.Frames(0.1f);
        return "ok";
    }

    static string Set(string arg)
    {
        string[] p = arg.Split(' ');
        // The value is the last word and the key is the first. A slider is tried before a
        // scrollbar of the same key.
        float v = float.Parse(p[p.Length - 1], CultureInfo.InvariantCulture);
        Component c = (Component)Find<Slider>(p[0]) ?? Find<Scrollbar>(p[0]);
        if (c is Slider s) s.value = v;
        else if (c is Scrollbar sb) sb.value = v;
        else return "no slider or scrollbar: " + p[0];
        // Sliders call their own listeners. OnChange covers the others, such as the agreement
        // scrollbar that the Preloader scene registers.
        if (OnChange.TryGetValue(c, out Action a)) a();
        Game.Frames(0.1f);
        return "ok";
    }

    // the wait counts game time, and at least as many real seconds (up to 10) for the stand-in's answers
    public static bool Until(string text, float seconds, bool shown = true)
    {
        var real = System.Diagnostics.Stopwatch.StartNew();
        // Keeps polling until the game time reaches the limit and at least min(seconds, 10) real
        // seconds have passed. Until(x, 30) therefore checks up to 120 times, 0.25 s apart. With
        // shown false, it succeeds once the text is gone.
        for (float t = 0; t < seconds || real.Elapsed.TotalSeconds < Math.Min(seconds, 10); t += 0.25f)
        {
            if (Show().Contains(text) == shown) return true;
            Game.Frames(0.25f);
        }
        return false;
    }
}
