// Drives the game through the start (example/Host), as a player's typed commands do.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    /// <summary>The game's static fields with the values they start a process with.</summary>
    private static readonly (FieldInfo field, object value)[] initialStatics = typeof(GameManager).Assembly.GetTypes()
        .Where(type => !type.ContainsGenericParameters)
        .SelectMany(type =>
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            return type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
        })
        .Where(field => !field.IsLiteral && !field.IsInitOnly)
        .Select(field => (field, field.GetValue(null))).ToArray();

    /// <summary>
    /// A fresh start on the main menu, with fixed random numbers and the game's static state as a new
    /// process has it.
    /// </summary>
    public static Host Start(int seed = 1)
    {
        UnityEngine.Debug.Quiet = true;
        UnityEngine.Random.InitState(seed);
        Time.timeScale = 1f;
        Engine.QuitRequested = false;
        foreach ((FieldInfo field, object value) in initialStatics)
        {
            field.SetValue(null, value is ICollection ? Activator.CreateInstance(value.GetType()) : value);
        }
        return new Host();
    }

    /// <summary>A fresh local match: Play, then Play Local.</summary>
    public static Host Local(int seed = 1)
    {
        Host host = Start(seed);
        host.Run("click Play", "click Play Local");
        return host;
    }

    /// <summary>Runs the commands in order; answers what the last one printed.</summary>
    public static string Run(this Host host, params string[] commands)
    {
        string output = "";
        foreach (string command in commands) { output = host.Execute(command); }
        return output;
    }

    /// <summary>The active object of that name, or null.</summary>
    public static GameObject Find(string name) => Engine.AllObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);

    public static T Get<T>(string name) => Find(name).GetComponent<T>();

    /// <summary>The cell at a column and row (row 0 on top).</summary>
    public static Cell Cell(int column, int row) => Get<Cell>($"Cell {column},{row}");
}
