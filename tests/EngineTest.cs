using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a reset engine, the game's static singletons cleared, and a temporary
/// working directory (the save files are written relative to it).
/// </summary>
public abstract class EngineTest : IDisposable
{
    readonly string _oldDir = Directory.GetCurrentDirectory();
    protected readonly string Dir = Path.Combine(Path.GetTempPath(), "deru-test-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Directory.CreateDirectory(Dir);
        Directory.SetCurrentDirectory(Dir);
        Engine.Reset();
        ClearSingletons();
    }

    /// <summary>The game keeps its services in static fields; a new start begins without them.</summary>
    protected static void ClearSingletons()
    {
        foreach (var type in typeof(SelsaRio.Schlicht.Menu.Bootstraper).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsLiteral && !f.IsInitOnly && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
                    f.SetValue(null, null);
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(_oldDir);
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }

    /// <summary>A new start in the bootstrap scene: what build adds to it first, then the example's objects.</summary>
    protected static SelsaRio.Schlicht.Menu.Bootstraper Boot(Action build = null)
    {
        Engine.Reset(SelsaRio.Schlicht.Menu.AbstractOrder.Bootstrap_scenename);
        ClearSingletons();
        build?.Invoke();
        return Program.BuildBootstrapScene();
    }

    /// <summary>A new scene object carrying the given component.</summary>
    protected static T Make<T>(string name = null, Transform parent = null) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }
}
