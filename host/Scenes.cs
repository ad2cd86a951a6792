// The scenes, built in code as the Unity scenes would hold them (scenes are not written), and the helper that gives a
// script's unset serialized UI fields fresh objects of their declared type.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
    public static void Register()
    {
        Shell.OnChange.Clear();
        SceneManager.RegisterScene(0, "Preloader", Preloader);
        SceneManager.RegisterScene(1, "Station", Station);
        SceneManager.RegisterScene(2, "Battle", () => { BattleHost.Build(); TutorialBattle.Build(); });
        SceneManager.RegisterScene(3, "TutorialBattle", () => { BattleHost.Build(); TutorialBattle.Build(); });
    }

    /// <summary>A new object, under a parent if one is given.</summary>
    public static GameObject Make(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent;
        return go;
    }

    /// <summary>A new object holding the component T, its UI parts made.</summary>
    public static T Make<T>(string name, Transform parent = null) where T : Component => (T)Add(Make(name, parent), typeof(T));

    /// <summary>Gives each unset serialized field of a UI or GameObject type a fresh child object, named after the field;
    /// unset arrays, lists and [Serializable] objects get empty ones, as Unity's serializer never leaves them null.</summary>
    public static T Fill<T>(T script) where T : Component
    {
        for (Type t = script.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(script) is object v && !(v is UnityEngine.Object o && o == null)) continue;
                if (ft.IsArray)
                    f.SetValue(script, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)
                    || ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && ft.Assembly == script.GetType().Assembly && ft.GetConstructor(Type.EmptyTypes) != null)
                    f.SetValue(script, Activator.CreateInstance(ft));
                else if (f.FieldType == typeof(GameObject))
                    f.SetValue(script, Make(f.Name, script.transform));
                else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.FieldType.Assembly == typeof(GameObject).Assembly)
                    f.SetValue(script, Add(Make(f.Name, script.transform), f.FieldType));
            }
        return script;
    }

    static Component Add(GameObject go, Type type)
    {
        if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
        var c = (Component)typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(go, null);
        if (c is Button || c is InputField)
        {
            go.AddComponent<Image>();
            Make<Text>("Text", go.transform);
        }
        return c;
    }

    /// <summary>Sets a script's serialized field, private ones too, as the scene would.</summary>
    public static T Set<T>(T script, string field, object value) where T : Component
    {
        for (Type t = script.GetType(); ; t = t.BaseType)
            if (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f)
            {
                f.SetValue(script, value);
                return script;
            }
    }

    /// <summary>Sets the label of a button made by Make.</summary>
    public static Button Label(Button button, string label)
    {
        button.transform.GetChild(0).GetComponent<Text>().text = label;
        return button;
    }

    /// <summary>A new labelled button, calling the action if one is given.</summary>
    public static Button NewButton(string name, Transform parent, string label, UnityEngine.Events.UnityAction action = null)
    {
        Button b = Label(Make<Button>(name, parent), label);
        return action == null ? b : Wire(b, action);
    }

    /// <summary>Puts the objects under a parent.</summary>
    public static void Under(Component parent, params Component[] children)
    {
        foreach (Component c in children) c.transform.parent = parent.transform;
    }

    /// <summary>A button calling the action, as a persistent onClick listener would.</summary>
    public static Button Wire(Button button, UnityEngine.Events.UnityAction action)
    {
        button.onClick.AddListener(action);
        return button;
    }

    static void Preloader()
    {
        Diagnostics(Fill(Make("DontDestroy").AddComponent<DontDestroy>()).transform);
        var preloader = Fill(Make("Canvas").AddComponent<global::Preloader>());
        Wire(preloader.confirmButton, preloader.ComfirmAgreement);
        preloader.confirmButton.transform.parent = preloader.agreementWindow.transform;
        preloader.agreementScroll.transform.parent = preloader.agreementWindow.transform;
        preloader.agreementText.transform.parent = preloader.agreementWindow.transform;
        preloader.confirmButton.GetComponentInChildren<Text>().text = "OK";
        preloader.confirmButton.interactable = false;
        preloader.agreementScroll.value = 1;
        Shell.OnChange[preloader.agreementScroll] = preloader.ActivateButton;
        preloader.agreementWindow.SetActive(false);
    }
}
