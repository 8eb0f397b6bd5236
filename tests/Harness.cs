// Runs the plug-in as the start joins it: Host.Load (BepInEx's part, then the game's content a few
// frames later) and Host.Battle, with the console captured. The engine is one static world, so the
// tests run one at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using DM;
using Landfall.TABS;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a fresh instance, so the console capture and the temporary config directory
/// belong to one test only, and Dispose undoes both.
/// </summary>
public abstract class Run : IDisposable
{
    readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Field initializers run before the constructor body, so this still holds the real console
    /// when the constructor swaps in log.
    /// </summary>
    readonly TextWriter console = Console.Out;
    /// <summary>
    /// Host.Load is given this directory, so the plug-in writes and reads its config here, not in a
    /// shared place.
    /// </summary>
    protected readonly string configDir = Directory.CreateTempSubdirectory().FullName;
    protected BaseUnityPlugin plugin;

    protected Run() => Console.SetOut(log);

    public void Dispose()
    {
        // The console is restored before the directory is deleted, so the real console is back
        // even if the delete throws.
        Console.SetOut(console);
        Directory.Delete(configDir, true);
    }

    protected string Log => log.ToString();

    /// <summary>
    /// With config null, any file already in configDir stays, so a second Load in the same test
    /// reads what the first wrote. The names in leftOut go to Host.Load, and the tests use them for
    /// sources they want absent.
    /// </summary>
    protected void Load(string config = null, params string[] leftOut)
    {
        if (config != null) File.WriteAllText(Path.Combine(configDir, "lanretro.turtlegear.cfg"), config);
        plugin = Host.Load(configDir, leftOut);
    }

    /// <summary>
    /// The parameters are reordered for Host.Battle, which takes each team's count right after its
    /// weapon name.
    /// </summary>
    protected static List<Unit> Fight(string red, string blue = "none", float distance = 10f, int blues = 1, int reds = 1, int props = 0) =>
        Host.Battle(red, reds, blue, blues, distance, props);

    protected static GameObject Weapon(string name) => Host.FindWeapon(name);

    /// <summary>
    /// Looks for a projectile whose GUID has the same first number as the plug-in's weapons and the
    /// given second number. Find returns null when there is none, which the tests assert for
    /// unregistered shots.
    /// </summary>
    protected static GameObject Shot(int id) =>
        new List<GameObject>(ContentDatabase.Instance().LandfallContentDatabase.GetProjectiles()).Find(p => C<ProjectileEntity>(p).Entity.GUID == new DatabaseID(738201500, id));

    /// <summary>
    /// Passing true includes inactive children, so parts that the plug-in has disabled are still
    /// found.
    /// </summary>
    protected static T C<T>(GameObject go) => go.GetComponentInChildren<T>(true);

    /// <summary>
    /// DoNotWrapExceptions lets an exception from the private method reach the test as itself, not
    /// wrapped in a TargetInvocationException.
    /// </summary>
    protected object Call(string method, params object[] args) =>
        plugin.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).Invoke(plugin, BindingFlags.DoNotWrapExceptions, null, args, null);

    protected object Field(string name) => plugin.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(plugin);

    /// <summary>Advances frames until done holds, for at most the given seconds.</summary>
    protected static bool Until(Func<bool> done, float seconds = 5f)
    {
        // The number of frames is seconds divided by the fixed step, so 5 seconds at a 0.02 step
        // gives 250 frames. The last check after the loop counts a condition that turns true on
        // the final frame.
        for (int i = 0; i < seconds / Time.fixedDeltaTime; i++)
        {
            if (done()) return true;
            PlayerLoop.Frame();
        }
        return done();
    }

    protected static Vector3 Pos(Unit unit) => unit.data.mainRig.position;

    protected static void Near(Vector3 expected, Vector3 actual, float within = 0.01f) =>
        Assert.True((expected - actual).magnitude <= within, $"expected {expected}, got {actual}");

    /// <summary>
    /// Only red, green and blue are compared, within 0.001; alpha is ignored.
    /// </summary>
    protected static void Near(Color expected, Color actual) =>
        Near(new Vector3(expected.r, expected.g, expected.b), new Vector3(actual.r, actual.g, actual.b), 0.001f);
}
