/*
 * Runs the game from standard input. Main picks the scene and the prefs file from the arguments,
 * Launch resets the device and builds the assets and scenes, and Execute turns each typed line
 * into one host call. Objects are addressed by the names that NamedObjects gives them, which Find,
 * Show and the click and inspect commands all share. Click and Inspect use reflection to call a
 * component's method or to print its fields, with Describe rendering each value as one line. A bad
 * command prints its error and the loop goes on, so a script of commands runs to its end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;

/// <summary>
/// The host's part: builds the scenes in code and turns typed commands into the device's input
/// and button presses. Usage: dotnet run --project example -- SCENE [--prefs FILE]
/// </summary>
public static class Program
{
    /// <summary>
    /// Command results are written here, and Launch replaces this writer with its own.
    /// </summary>
    private static TextWriter output = Console.Out;

    public static int Main(string[] args)
    {
        string prefs = "game.prefs";
        // --prefs takes the next word as the file, so 'Level_3 --prefs a.prefs' loads Level_3 with
        // a.prefs. '--prefs a.prefs' alone loads Menu, because the first word is the flag. A
        // trailing --prefs with no file keeps game.prefs.
        int at = Array.IndexOf(args, "--prefs");
        if (at >= 0 && at + 1 < args.Length)
            prefs = args[at + 1];
        Launch(args.Length > 0 && at != 0 ? args[0] : "Menu", prefs, Console.Out);
        string line;
        // Lines are read until standard input ends, so a piped script plays out before the host
        // quits and saves the prefs.
        while ((line = Console.ReadLine()) != null)
            Execute(line);
        Host.Quit();
        Host.SavePrefs();
        return 0;
    }

    /// <summary>Starts the game afresh: new assets, the device at rest, then the scene.</summary>
    public static void Launch(string scene, string prefsFile, TextWriter writer)
    {
        output = writer;
        Host.log = writer;
        // The invariant culture makes every parsed and printed number use a dot, whatever the
        // machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Host.UsePrefsFile(prefsFile);
        // A fixed seed makes random choices repeat from one launch to the next.
        UnityEngine.Random.InitState(1);
        // Every key, the three mouse buttons, touches and tilt start released or at zero, so
        // nothing from an earlier launch carries over.
        foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
            Host.SetKey(key, false);
        for (int button = 0; button < 3; button++)
            Host.SetMouseButton(button, false);
        Host.SetTouchCount(0);
        Host.SetTilt(0f);
        // Assets are built before the scenes are registered and loaded because the scene builders
        // read Assets fields such as carStats and playerCars.
        Assets.Build();
        Scenes.Register();
        Host.LoadScene(scene);
    }

    public static void Execute(string line)
    {
        // Runs of spaces collapse, so 'key  Space   down' still splits into three words. A line
        // starting with # is a comment.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
            return;
        try
        {
            switch (words[0])
            {
                case "wait":
                    Host.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "key":
                    // Any third word other than down means up. A missing word raises
                    // IndexOutOfRangeException, which is caught below.
                    Host.SetKey(Enum.Parse<KeyCode>(words[1]), words[2] == "down");
                    break;
                case "mouse":
                    Host.SetMouseButton(int.Parse(words[1]), words[2] == "down");
                    break;
                case "touch":
                    Host.SetTouchCount(int.Parse(words[1]));
                    break;
                case "tilt":
                    Host.SetTilt(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "click":
                    // The optional fourth word becomes the single argument of the method called.
                    Click(Find(words[1]), words[2], words.Length > 3 ? words[3] : null);
                    break;
                case "show":
                    Show();
                    break;
                case "prefs":
                    foreach (string pref in Host.PrefsLines())
                        output.WriteLine(pref);
                    break;
                case "inspect":
                    // The component is matched by the short name of its type. If none matches,
                    // First throws InvalidOperationException.
                    Inspect(Find(words[1]).GetComponents<Component>().First(c => c.GetType().Name == words[2]));
                    break;
                case "load":
                    Host.LoadScene(words[1]);
                    break;
                default:
                    output.WriteLine("Unknown command: " + words[0]);
                    break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is ArgumentException || e is FormatException || e is InvalidOperationException || e is KeyNotFoundException)
        {
            // Only these input errors are printed and swallowed here; any other exception leaves
            // Execute.
            output.WriteLine("Can't do '" + line.Trim() + "': " + e.Message);
        }
    }

    /// <summary>Scene objects in creation order, each named as the commands name it: NAME, or NAME#N where several share it.</summary>
    private static List<(string name, GameObject go)> NamedObjects()
    {
        // totals counts each name across the whole scene first, so even the first of several
        // copies gets #0. Six cars that each have a Spring0 child give Spring0#0 to Spring0#5 in
        // creation order, while a unique name stays bare.
        List<GameObject> all = Host.SceneObjects().ToList();
        Dictionary<string, int> totals = all.GroupBy(go => go.name).ToDictionary(g => g.Key, g => g.Count());
        Dictionary<string, int> seen = new Dictionary<string, int>();
        List<(string, GameObject)> named = new List<(string, GameObject)>();
        foreach (GameObject go in all)
        {
            // GetValueOrDefault gives 0 the first time a name is seen.
            int index = seen.GetValueOrDefault(go.name);
            seen[go.name] = index + 1;
            named.Add((totals[go.name] > 1 ? go.name + "#" + index : go.name, go));
        }
        return named;
    }

    private static GameObject Find(string name)
    {
        // Names are rebuilt on every call, from whatever SceneObjects returns at that moment.
        foreach ((string named, GameObject go) in NamedObjects())
        {
            if (named == name)
                return go;
        }
        // Execute catches this ArgumentException and prints it.
        throw new ArgumentException("no object named " + name);
    }

    /// <summary>What a button wired to Component.Method does when it is pressed.</summary>
    private static void Click(GameObject target, string call, string argument)
    {
        string[] parts = call.Split('.');
        // A first part of GameObject targets the object itself, as in GameObject.SetActive. Any
        // other first part picks the first component whose type name matches. A call with no dot
        // makes parts[1] throw IndexOutOfRangeException.
        object receiver = parts[0] == "GameObject" ? target : target.GetComponents<Component>().First(c => c.GetType().Name == parts[0]);
        // Overloads are filtered by parameter count: none for a bare click, exactly one when an
        // argument was typed.
        foreach (MethodInfo method in receiver.GetType().GetMethods().Where(m => m.Name == parts[1] && m.GetParameters().Length == (argument == null ? 0 : 1)))
        {
            object[] arguments = argument == null ? null : new[] { Converted(argument, method.GetParameters()[0].ParameterType) };
            // If the word can't become this overload's parameter type, the loop tries the next
            // overload. The ArgumentException below is thrown only when none fits.
            if (arguments != null && arguments[0] == null)
                continue;
            try
            {
                // For example, GameObject.SetActive false converts the word 'false' to the bool
                // false and invokes SetActive with it.
                method.Invoke(receiver, arguments);
            }
            catch (TargetInvocationException e)
            {
                // An exception inside the called method is printed with its own type and message
                // and ends only this click.
                output.WriteLine(e.InnerException.GetType().Name + ": " + e.InnerException.Message);
            }
            // The method returns after the first overload that accepted the argument, even if that
            // call threw.
            return;
        }
        throw new ArgumentException("no " + call + " takes " + (argument == null ? "no argument" : "'" + argument + "'"));
    }

    /// <summary>The typed word as a value of the parameter's type: a string as typed, a number or bool converted; null when it can't be one.</summary>
    private static object Converted(string word, Type type)
    {
        try
        {
            // string is itself IConvertible, so a string parameter gets the word unchanged. A type
            // that isn't IConvertible, such as GameObject, gives null at once, and '300' for a
            // byte overflows and also gives null.
            return typeof(IConvertible).IsAssignableFrom(type) ? Convert.ChangeType(word, type, CultureInfo.InvariantCulture) : null;
        }
        catch (Exception e) when (e is FormatException || e is OverflowException)
        {
            return null;
        }
    }

    /// <summary>Every text that is on screen: active, enabled, not empty and not scaled away.</summary>
    private static void Show()
    {
        foreach ((string name, GameObject go) in NamedObjects())
        {
            TextMeshProUGUI text = go.GetComponent<TextMeshProUGUI>();
            // Texts scaled to zero are skipped, which keeps the menu's LoadingScreen out of the
            // listing. Empty texts are left out too.
            if (text == null || !text.isActiveAndEnabled || text.text.Length == 0 || go.transform.lossyScale.x == 0f)
                continue;
            // Newlines are escaped so each text prints on one line after its object's name.
            output.WriteLine(name + ": " + text.text.Replace("\n", "\\n"));
        }
    }

    /// <summary>The component's public and [SerializeField] fields, and the public properties of engine types, as the inspector shows them.</summary>
    private static void Inspect(Component component)
    {
        Type type = component.GetType();
        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            // Private [SerializeField] fields are listed only when declared outside the engine's
            // assembly.
            bool shown = field.IsPublic || (field.IsDefined(typeof(SerializeField)) && field.DeclaringType.Assembly != typeof(Component).Assembly);
            if (shown)
                output.WriteLine(field.Name + " = " + Describe(field.GetValue(component)));
        }
        // Engine components such as Rigidbody keep their values in properties. For those, the
        // settable properties declared on that exact type are printed as well.
        if (type.Assembly == typeof(Component).Assembly)
        {
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                if (property.CanWrite)
                    output.WriteLine(property.Name + " = " + Describe(property.GetValue(component)));
            }
        }
    }

    private static string Describe(object value)
    {
        // A destroyed engine object compares equal to null through the engine's overloaded ==, so
        // it prints None just like a real null.
        if (value == null || (value is UnityEngine.Object o && o == null))
            return "None";
        // Engine objects are checked before IEnumerable because Transform is enumerable over its
        // children. Here any engine object prints only its name.
        if (value is UnityEngine.Object named)
            return named.name;
        // Strings are checked before IEnumerable too, since otherwise they would print as a list
        // of characters.
        if (value is string s)
            return "\"" + s.Replace("\n", "\\n") + "\"";
        // Floats print with at most three decimals and trailing zeros dropped, so 0.2 prints as
        // 0.2 and 1/3 prints as 0.333.
        if (value is float f)
            return f.ToString("0.###", CultureInfo.InvariantCulture);
        // A multi-dimensional array prints only its element type and shape, for example
        // Single[4,3].
        if (value is Array grid && grid.Rank > 1)
            return grid.GetType().GetElementType().Name + "[" + string.Join(",", Enumerable.Range(0, grid.Rank).Select(grid.GetLength)) + "]";
        // Other collections print each element through Describe, so a List<float> holding 1 and
        // 2.5 shows [1, 2.5].
        if (value is System.Collections.IEnumerable list)
            return "[" + string.Join(", ", list.Cast<object>().Select(Describe)) + "]";
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
