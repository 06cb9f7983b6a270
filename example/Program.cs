// The start: does the mod loader's and the game's part for the plugins in GAME/BepInEx/plugins,
// then runs one engine frame after each command read from standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- GAME");
    return 2;
}

string game = Path.GetFullPath(args[0]);
Paths.BepInExRootPath = Path.Combine(game, "BepInEx");
Paths.ConfigPath = Path.Combine(Paths.BepInExRootPath, "config");
Paths.PluginPath = Path.Combine(Paths.BepInExRootPath, "plugins");
Application.dataPath = Path.Combine(game, "REPO_Data");

// The loader: every plugin class, each loaded from its own file, on one object kept across scenes
var manager = new GameObject("BepInEx_Manager");
UnityEngine.Object.DontDestroyOnLoad(manager);
foreach (var dll in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories).OrderBy(f => f))
    foreach (var type in Assembly.LoadFrom(dll).GetTypes().Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && !t.IsAbstract))
        manager.AddComponent(type);

// The game: the player's commands, one a line, each followed by one frame
string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 2);
    string arg = words.Length > 1 ? words[1] : "";
    switch (words[0])
    {
        case "scene":
            SceneManager.LoadScene(arg);
            break;
        case "quit":
            Application.Quit();
            return 0;
        case "mouse":
            var xy = arg.Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            Input.mousePosition = new Vector3(xy[0], xy[1], 0f);
            break;
        case "click":
            Resources.FindObjectsOfTypeAll<Button>().FirstOrDefault(b => b.gameObject.name == arg && b.isActiveAndEnabled)?.onClick.Invoke();
            break;
        case "show":
            foreach (var canvas in Resources.FindObjectsOfTypeAll<Canvas>().Where(c => c.isRootCanvas && c.isActiveAndEnabled))
            {
                Console.WriteLine($"{canvas.gameObject.name} (order {canvas.sortingOrder})");
                Show(canvas.transform, "  ");
            }
            break;
        default:
            Console.Error.WriteLine($"unknown command: {line}");
            break;
    }
    Application.Frame();
}
return 0;

// Each active child as an indented tree: its anchored position and, where it has one, its text
static void Show(Transform parent, string indent)
{
    for (int i = 0; i < parent.childCount; i++)
    {
        var child = parent.GetChild(i);
        if (!child.gameObject.activeSelf) continue;
        var pos = ((RectTransform)child).anchoredPosition;
        var text = child.gameObject.GetComponent<Text>();
        Console.WriteLine(FormattableString.Invariant($"{indent}{child.gameObject.name} ({pos.x}, {pos.y})")
            + (text == null ? "" : $" \"{text.text.Replace("\n", "\\n")}\""));
        Show(child, indent + "  ");
    }
}
