// The start: a console example that does the hosts' part around the plug-in. BepInEx's part: load
// TurtleGear.dll and add the class marked [BepInPlugin] with its Info, Config and Logger. The game's
// part: advance frames, load the content database a few frames later, print what it holds, and,
// when asked, fight a battle between Red and Blue units armed with named weapons.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using DM;
using Landfall.TABS;
using Landfall.TABS.AI.Systems;
using ToyBox;
using Unity.Entities;
using UnityEngine;

public static class Host
{
    /// <summary>Starts from nothing, loads the plug-in, and loads the game's content 3 frames later.</summary>
    public static BaseUnityPlugin Load(string configDir, ICollection<string> leftOut)
    {
        PlayerLoop.Reset();
        BaseUnityPlugin plugin = Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "TurtleGear.dll"), configDir)[0];
        PlayerLoop.Run(0.06f);
        ContentDatabase.Load(leftOut);
        PlayerLoop.Run(0.04f);
        return plugin;
    }

    static string English(string entityName) => Localizer.GetLanguage(Localizer.Language.EN).TryGetValue(entityName, out string text) ? text : entityName;

    /// <summary>The database's weapon whose English text (else entity name) is name, in any case.</summary>
    public static GameObject FindWeapon(string name)
    {
        foreach (GameObject weapon in ContentDatabase.Instance().LandfallContentDatabase.GetWeapons())
            if (string.Equals(English(weapon.GetComponentInChildren<WeaponItem>(true).Entity.Name), name, StringComparison.OrdinalIgnoreCase)) return weapon;
        return null;
    }

    /// <summary>
    /// Red units at x = 0 facing +x and Blue units at x = distance facing -x, 3 apart along z, with
    /// 1000 health; toy props 2 ahead of the Red units. An unknown weapon leaves its side unarmed.
    /// </summary>
    public static List<Unit> Battle(string redWeapon, int reds, string blueWeapon, int blues, float distance, int props)
    {
        var units = new List<Unit>();
        void Side(Team team, string weaponName, int count, float x, Vector3 facing)
        {
            GameObject weapon = FindWeapon(weaponName);
            if (weapon == null) Console.WriteLine("no weapon named " + weaponName + ": the " + team + " units are unarmed");
            for (int i = 0; i < count; i++)
            {
                new UnitBlueprint { name = team + " " + (i + 1), health = 1000f, RightWeapon = weapon }.Spawn(new Vector3(x, 0.5f, 3f * i), Quaternion.LookRotation(facing), team, out Unit unit);
                units.Add(unit);
            }
        }
        Side(Team.Red, redWeapon, reds, 0f, new Vector3(1f, 0f, 0f));
        Side(Team.Blue, blueWeapon, blues, distance, new Vector3(-1f, 0f, 0f));
        for (int i = 0; i < props; i++)
        {
            var prop = new GameObject("Prop " + (i + 1));
            prop.transform.position = new Vector3(2f, 0.5f, 3f * (i % Math.Max(reds, 1)));
            prop.AddComponent<Collider>();
            prop.AddComponent<ToyBuilding>().rig = prop.AddComponent<Rigidbody>();
        }
        return units;
    }

    public static void PrintDatabase()
    {
        LandfallContentDatabase db = ContentDatabase.Instance().LandfallContentDatabase;
        foreach (GameObject weapon in db.GetWeapons())
        {
            WeaponItem item = weapon.GetComponentInChildren<WeaponItem>(true);
            Console.WriteLine("weapon     " + item.Entity.GUID + "  " + English(item.Entity.Name) + "  tags: " + string.Join(", ", item.tags.ConvertAll(t => t.tagType + " " + t.value)));
        }
        foreach (GameObject shot in db.GetProjectiles())
        {
            ProjectileEntity entity = shot.GetComponentInChildren<ProjectileEntity>(true);
            Console.WriteLine("projectile " + entity.Entity.GUID + "  " + entity.DisplayName + "  tags: none");
        }
    }

    public static void PrintUnits()
    {
        foreach (Unit unit in World.Active.GetOrCreateManager<TeamSystem>().GetAllUnits())
            Console.WriteLine($"  {unit.name,-8} {unit.Team,-5} at {unit.data.mainRig.position}  health {unit.data.healthHandler.health}  {(unit.data.Dead ? "dead" : "alive")}");
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        string config = Path.Combine("BepInEx", "config"), red = null, blue = "none";
        var leftOut = new List<string>();
        int reds = 1, blues = 1, props = 0;
        float distance = 20f, seconds = 5f;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            string value = args[i + 1];
            switch (args[i])
            {
                case "--config": config = value; break;
                case "--leave-out": leftOut.Add(value); break;
                case "--red": red = value; break;
                case "--blue": blue = value; break;
                case "--reds": reds = int.Parse(value); break;
                case "--blues": blues = int.Parse(value); break;
                case "--props": props = int.Parse(value); break;
                case "--distance": distance = float.Parse(value, CultureInfo.InvariantCulture); break;
                case "--seconds": seconds = float.Parse(value, CultureInfo.InvariantCulture); break;
                default: Console.WriteLine("unknown option " + args[i]); return;
            }
        }
        Host.Load(config, leftOut);
        Host.PrintDatabase();
        if (red == null) return;
        Host.Battle(red, reds, blue, blues, distance, props);
        Console.WriteLine("before:");
        Host.PrintUnits();
        PlayerLoop.Run(seconds);
        Console.WriteLine("after " + seconds.ToString(CultureInfo.InvariantCulture) + " s:");
        Host.PrintUnits();
    }
}
