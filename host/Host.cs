using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The Unity player's part: builds the persistent object, loads "Menu", runs the frames and takes the commands
//   call Type.method [arg] | call Type[n].method [arg]   a UI button's On Click
//   type Type.field text                                 typing into an input field
//   tap x y                                              a touch at that fraction of the screen
//   wait s                                               runs the game for s seconds
//   show                                                 the scene's name and every active, non-empty Text
public static class Host
{
    static readonly Assembly game = typeof(GameControl).Assembly;

    /// <summary>A fresh start of the game, as on a phone.</summary>
    public static void Start()
    {
        Engine.Reset();
        foreach (var type in game.GetTypes())
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(bool))
                    if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType == typeof(bool) ? (object)false : null);
        Scenes.Register();
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("scene: " + scene.name);
        Engine.Build(Scenes.Persistent);
        SceneManager.LoadScene("Menu");
        Engine.Flush();
    }

    public static void Run(string line, bool paced = false)
    {
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string rest = words.Length > 1 ? words[1] : "";
        try
        {
            switch (words[0])
            {
                case "call": Call(rest); break;
                case "type": Type(rest); break;
                case "tap":
                    var xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    Engine.Tap(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
                    break;
                case "wait": Wait(float.Parse(rest, CultureInfo.InvariantCulture), paced); break;
                case "show": Console.Write(Show()); break;
                default: Console.WriteLine("unknown command: " + words[0]); break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("cannot " + line.Trim() + ": " + e.Message);
        }
    }

    /// <summary>Runs the frames of that many seconds; paced to the clock when a player watches.</summary>
    public static void Wait(float seconds, bool paced = false)
    {
        int frames = (int)Math.Round(seconds / Time.fixedDeltaTime);
        var clock = Stopwatch.StartNew();
        for (int i = 1; i <= frames; i++)
        {
            Engine.Frame();
            if (paced)
            {
                int ahead = (int)(i * Time.fixedDeltaTime * 1000 - clock.ElapsedMilliseconds);
                if (ahead > 0) Thread.Sleep(ahead);
            }
        }
    }

    public static string Show()
    {
        var lines = new List<string> { "scene: " + Engine.sceneName };
        foreach (var text in Engine.Live<Text>())
            if (text.gameObject.activeInHierarchy && text.enabled && text.text != "")
                lines.Add(text.name + ": " + Regex.Replace(text.text, "<[^>]*>", "").Replace("\n", " "));
        return string.Join(Environment.NewLine, lines) + Environment.NewLine;
    }

    /// <summary>The live object of that type: "Type" or "Type[n]", the n-th in the scene.</summary>
    public static MonoBehaviour Find(string name)
    {
        var m = Regex.Match(name, @"^(\w+)(?:\[(\d+)\])?$");
        var type = game.GetType(m.Groups[1].Value) ?? throw new ArgumentException("no script named " + m.Groups[1].Value);
        int n = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
        var live = Engine.Live<MonoBehaviour>().Where(c => c.GetType() == type).ToList();
        if (n >= live.Count) throw new ArgumentException("no live " + name);
        return live[n];
    }

    static void Call(string rest)
    {
        string[] p = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        int dot = p[0].LastIndexOf('.');
        var target = Find(p[0].Substring(0, dot));
        string name = p[0].Substring(dot + 1);
        var method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == (p.Length > 1 ? 1 : 0))
            ?? throw new MissingMemberException("no button method " + name);
        object[] args = method.GetParameters().Select(a => a.ParameterType.IsEnum
            ? Enum.Parse(a.ParameterType, p[1])
            : Convert.ChangeType(p[1], a.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        Engine.Guard(() => method.Invoke(target, args));
    }

    static void Type(string rest)
    {
        string[] p = rest.Split(' ', 2);
        int dot = p[0].LastIndexOf('.');
        var target = Find(p[0].Substring(0, dot));
        var field = target.GetType().GetField(p[0].Substring(dot + 1)) ?? throw new MissingMemberException("no field " + p[0]);
        ((Text)field.GetValue(target)).text = p.Length > 1 ? p[1] : "";
    }
}
