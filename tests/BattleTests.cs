// In battle: each new weapon's work, then the rules it rests on.
using System.Collections.Generic;
using Landfall.TABS;
using Landfall.TABS.AI.Components.Tags;
using Landfall.TABS.AI.Systems;
using ToyBox;
using TraversalWeapons;
using Unity.Entities;
using UnityEngine;
using Xunit;

public class BattleTests : Run
{
    /// <summary>
    /// Fetched again on each use from the active world, so every test reads the TeamSystem of the
    /// battle it has just loaded.
    /// </summary>
    static TeamSystem Teams => World.Active.GetOrCreateManager<TeamSystem>();
    /// <summary>
    /// These are the expected team tints of a unit's main-rig material; the colour asserts below
    /// compare against them or against blends of them.
    /// </summary>
    static readonly Color blue = new Color(0.1f, 0.2f, 0.8f), red = new Color(0.8f, 0.1f, 0.1f);

    [Fact]
    public void UnitShooterSpawnsAUnitAheadKillsItAndFlingsIt()
    {
        Load();
        Fight("Unit Shooter", distance: 25f);
        // After the shot there are three units: the two fighters plus the one the weapon spawned,
        // which sits second in Red's win-condition list.
        Assert.True(Until(() => Teams.GetAllUnits().Count == 3));
        Unit dude = Teams.GetWinConditionTeamUnits(Team.Red)[1];
        // The spawned unit appears ahead of the shooter at about (3.3, 0.6, 0) and stays alive for
        // exactly one more frame.
        Near(new Vector3(3.3f, 0.6f, 0f), Pos(dude));
        Assert.False(dude.data.Dead);
        PlayerLoop.Frame();
        Assert.True(dude.data.Dead);
        Assert.True(Until(() => dude.data.mainRig.velocity.x > 50f, 0.1f));
        // Every rig of the spawned body, not only the main one, must carry the same fling of about
        // (60, 7.9, 0).
        foreach (Rigidbody rig in dude.GetComponentInChildren<RigidbodyHolder>().AllRigs) Near(new Vector3(60f, 7.9f, 0f), rig.velocity, 0.15f);
    }

    [Fact]
    public void GravityGunGrabsHoldsAndThrowsAnEnemyThenLetsItGo()
    {
        Load();
        List<Unit> units = Fight("Gravity Gun", blues: 2);
        Unit victim = units[1], other = units[2];
        Assert.True(Until(() => victim.GetComponent<gravpuntguy>() != null));
        PlayerLoop.Run(1f);
        Rigidbody[] rigs = victim.GetComponentInChildren<RigidbodyHolder>().AllRigs;
        Assert.All(rigs, r => Assert.False(r.useGravity));
        Assert.False(victim.GetComponent<GravityHandler>().enabled);
        Assert.True(victim.data.weaponHandler.Stopped);
        Assert.Equal("gravgunorange", Assert.Single(victim.GetComponent<UnitColorHandler>().colors).colorName);
        Assert.Equal(new Color(1f, 0.5f, 0f), victim.data.mainRig.transform.Find("gravgunorangeglow").GetComponent<Light>().color);
        // The held victim's tint is 70% of the way from blue to orange: (0.1 + 0.9 × 0.7, 0.2 +
        // 0.3 × 0.7, 0.8 − 0.8 × 0.7) = (0.73, 0.41, 0.24).
        Near(Color.Lerp(blue, new Color(1f, 0.5f, 0f), 0.7f), victim.data.mainRig.GetComponent<Renderer>().sharedMaterial.color);
        Near(new Vector3(3f, 1f, 0f), Pos(victim), 0.3f);

        Assert.True(Until(() => Log.Contains("gravgunthrow")));
        // The throw aims the victim at the other enemy at speed 60, plus 2 upward; with the other
        // unit straight ahead along x this gives (60, 2, 0).
        Near((Pos(other) - Pos(victim)).normalized * 60f + Vector3.up * 2f, victim.data.mainRig.velocity, 0.01f);
        Assert.True(Until(() => victim.GetComponent<gravpuntguy>() == null));
        // The impact costs the other enemy 120 health and the thrown victim 80, out of 1000 each.
        Assert.Equal((880f, 920f), (other.data.healthHandler.health, victim.data.healthHandler.health));
        Assert.All(rigs, r => Assert.True(r.useGravity));
        Assert.True(victim.GetComponent<GravityHandler>().enabled);
        Assert.Empty(victim.GetComponent<UnitColorHandler>().colors);
        Near(blue, victim.data.mainRig.GetComponent<Renderer>().sharedMaterial.color);
        // Letting the victim go also frees the holder's slot, so the count of held units falls
        // back to zero.
        Assert.Equal(0, units[0].GetComponentInChildren<GravityGun>().howmanyheld);
    }

    [Fact]
    public void GravityGunGrabsANearbyPropInsteadAndThrowsItAtTheEnemy()
    {
        Load();
        Unit enemy = Fight("Gravity Gun", distance: 20f, props: 1)[1];
        Rigidbody prop = Object.FindObjectsOfType<ToyBuilding>()[0].rig;
        Assert.True(Until(() => prop.GetComponent<gravpuntprop>() != null));
        Assert.Null(enemy.GetComponent<gravpuntguy>());
        PlayerLoop.Run(1f);
        Assert.False(prop.useGravity);
        // The grabbed prop floats at a height between 1.4 and 2 with its gravity off before it is
        // thrown at speed 70.
        Assert.InRange(prop.position.y, 1.4f, 2f);
        Assert.True(Until(() => Log.Contains("gravgunthrow")));
        Assert.Equal(70f, prop.velocity.magnitude, 2);
        Assert.True(Until(() => enemy.data.healthHandler.health < 1000f, 1f));
        // The prop's hit takes the enemy from 1000 down to 600.
        Assert.Equal(600f, enemy.data.healthHandler.health);
    }

    [Fact]
    public void GravityGunCatchesAnEnemyShotAndThrowsItBackUnlessCatchingIsOff()
    {
        Load();
        List<Unit> units = Fight("Gravity Gun", "MG42", 28f);
        gravcatchproj caught = null;
        // Array.Find with a test that is always true just takes the first caught shot, if any.
        Assert.True(Until(() => (caught = System.Array.Find(Object.FindObjectsOfType<gravcatchproj>(), c => true)) != null, 1f));
        MoveTransform move = caught.themove;
        Vector3 before = caught.origvelo;
        PlayerLoop.Frame();
        // Once caught, the enemy's shot changes to Red's side and its MoveTransform is disabled
        // until the throw-back.
        Assert.Equal(Team.Red, caught.GetComponent<TeamHolder>().team);
        Assert.False(move.enabled);
        Assert.True(Until(() => caught == null, 0.5f));
        Assert.True(move.enabled);
        // The shot comes back towards the shooter's unit at 1.5 times the speed it had when
        // caught; for example, a shot caught at 40 returns at 60.
        Near((Pos(units[1]) - move.transform.position).normalized * before.magnitude * 1.5f, move.velocity, 0.5f);
        Assert.True(Until(() => units[1].data.healthHandler.health < 1000f, 1f));

        // With catching switched off in the config, no shot is ever caught, and the holder takes
        // the MG42's hits.
        Load("[Grav Gun]\ncatchproj = false\n");
        units = Fight("Gravity Gun", "MG42", 28f);
        Assert.False(Until(() => Object.FindObjectsOfType<gravcatchproj>().Length > 0, 1f));
        Assert.True(units[0].data.healthHandler.health < 1000f);
    }

    [Fact]
    public void ColorFlipperMovesTheLastBlueUnitToRedEverywhereAndRedWins()
    {
        Load();
        List<Unit> units = Fight("Color Flipper", distance: 15f);
        Unit flipped = units[1];
        Assert.True(Until(() => flipped.Team == Team.Red, 2f));
        Assert.Equal(Team.Red, flipped.data.team);
        // Red's list ends up holding only the flipper and the flipped unit, and Blue's is empty,
        // which ends the battle with Red as the winner.
        Assert.Equal(new[] { units[0], flipped }, Teams.GetWinConditionTeamUnits(Team.Red));
        Assert.Empty(Teams.GetWinConditionTeamUnits(Team.Blue));
        GameObjectEntity entity = flipped.GetComponent<GameObjectEntity>();
        // The flip also reaches the ECS side: the entity's shared Team value turns Red, and no
        // unit keeps a target, since each HasTargetTag is reset to Entity.Null.
        Assert.Equal((int)Team.Red, entity.EntityManager.GetSharedComponentData<Landfall.TABS.AI.Components.Team>(entity.Entity).Value);
        foreach (Unit unit in units) Assert.Equal(Entity.Null, entity.EntityManager.GetComponentData<HasTargetTag>(unit.GetComponent<GameObjectEntity>().Entity).Target);
        Assert.All(flipped.GetComponentsInChildren<TeamHolder>(true), h => Assert.Equal(Team.Red, h.team));
        Near(red, flipped.data.mainRig.GetComponent<Renderer>().sharedMaterial.color);
        Assert.Contains("winner: Red", Log);
    }

    [Fact]
    public void SwapGunTradesThePlacesOfShooterAndTarget()
    {
        Load();
        List<Unit> units = Fight("Swap Gun", distance: 20f);
        Vector3 shooter = Pos(units[0]), target = Pos(units[1]);
        Assert.True(Until(() => Pos(units[0]).x > 10f, 2f));
        // The two units trade places to within 0.3 of each other's starting spot.
        Near(target, Pos(units[0]), 0.3f);
        Near(shooter, Pos(units[1]), 0.3f);
    }

    [Fact]
    public void StraightFireballFliesStraightWhereTheGamesFireballDrops()
    {
        Load();
        Fight("Fireball (straight)", "Fireball Staff", 25f);
        var first = new Dictionary<MoveTransform, Vector3>();
        var last = new Dictionary<MoveTransform, Vector3>();
        for (int i = 0; i < 60; i++)
        {
            PlayerLoop.Frame();
            foreach (MoveTransform move in Object.FindObjectsOfType<MoveTransform>())
            {
                if (!first.ContainsKey(move)) first[move] = move.velocity;
                last[move] = move.velocity;
            }
        }
        Assert.Equal(2, first.Count);
        // Exactly two moving shots are seen; the red one keeps its first velocity over 60 frames,
        // while the blue one's vertical speed falls by more than 2.
        foreach (MoveTransform move in first.Keys)
            if (move.GetComponent<TeamHolder>().team == Team.Red) Assert.Equal(first[move], last[move]);
            else Assert.True(last[move].y < first[move].y - 2f);
    }

    [Fact]
    public void MachineGunsWithoutLaydownFireWithTheirAnimationsGone()
    {
        foreach (string gun in new[] { "MG42", "M2" })
        {
            Load();
            // The no-laydown variant has no WeaponAnimation component, so in the log only the blue
            // unit's plain gun plays Laydown and the red unit plays no animation.
            Assert.Null(C<WeaponAnimation>(Weapon(gun + " (no laydown)")));
            Unit target = Fight(gun + " (no laydown)", gun, 30f)[1];
            PlayerLoop.Run(1f);
            Assert.True(target.data.healthHandler.health < 1000f);
            Assert.Contains("animation: Blue 1 plays Laydown", Log);
            Assert.DoesNotContain("animation: Red 1", Log);
        }
    }

    [Fact]
    public void GravityGunRefusesSelfTeamMatesTheDeadAndTheHeldAndKeepsToTheHoldLimit()
    {
        // A limit of one held unit makes the second enemy's grab a test of that limit.
        Load("[Grav Gun]\nhowmanycanhold = 1\n");
        List<Unit> units = Fight("Gravity Gun", distance: 40f, blues: 3, reds: 2);
        GravityGun gun = units[0].GetComponentInChildren<GravityGun>();
        units[4].data.healthHandler.Die(null);
        // Grabbing one's own unit, a team-mate and a dead enemy must each be refused, leaving the
        // count at zero.
        foreach (int i in new[] { 0, 1, 4 }) gravpuntguy.grabdaguy(units[0], units[i], gun);
        Assert.Equal(0, gun.howmanyheld);
        gravpuntguy.grabdaguy(units[0], units[2], gun);
        // A second grab of the unit already held neither adds a second gravpuntguy nor raises the
        // count.
        gravpuntguy.grabdaguy(units[0], units[2], gun);
        gravpuntguy.grabdaguy(units[0], units[3], gun);
        Assert.Equal(1, gun.howmanyheld);
        Assert.Single(units[2].GetComponentsInChildren<gravpuntguy>(true));
        Assert.Null(units[3].GetComponent<gravpuntguy>());
        // After 3.5 seconds the held unit has been let go and the slot is free again, so the unit
        // refused earlier can now be taken.
        PlayerLoop.Run(3.5f);
        Assert.Equal(0, gun.howmanyheld);
        gravpuntguy.grabdaguy(units[0], units[3], gun);
        Assert.NotNull(units[3].GetComponent<gravpuntguy>());
    }

    [Fact]
    public void GravityGunCatchesOnlyNearFastShotsHeadingAtTheHolder()
    {
        Load("[Grav Gun]\ntheprojcatchdist = 10\n");
        List<Unit> units = Fight("Gravity Gun", distance: 40f);
        GameObject prefab = C<RangeWeapon>(Weapon("MG42")).ObjectToSpawn;
        GameObject Incoming(float x, float speed)
        {
            GameObject shot = Object.Instantiate(prefab, null);
            shot.transform.position = new Vector3(x, 0.5f, 0f);
            shot.GetComponent<TeamHolder>().team = Team.Blue;
            shot.GetComponent<TeamHolder>().spawner = units[1].gameObject;
            shot.GetComponent<MoveTransform>().velocity = new Vector3(speed, 0f, 0f);
            return shot;
        }
        // With the catch distance at 10, only the shot at x = 8 moving at −10 is caught; the one
        // at x = 30 is too far, the one at −2 is too slow, and the one moving at +20 is heading
        // away.
        GameObject near = Incoming(8f, -10f), far = Incoming(30f, -20f), slow = Incoming(5f, -2f), away = Incoming(5f, 20f);
        PlayerLoop.Run(0.12f);
        Assert.NotNull(near.GetComponent<gravcatchproj>());
        Assert.All(new[] { far, slow, away }, shot => Assert.Null(shot.GetComponent<gravcatchproj>()));
    }

    [Fact]
    public void ColorFlipperFlipsOnlyRedAndBlueAndNamesNoWinnerWhileTheTeamHasOthers()
    {
        Load();
        List<Unit> units = Fight("Swap Gun", distance: 40f, reds: 2);
        // A unit on the neutral side, spawned 10 ahead along z, shows that the flip touches only
        // Red and Blue.
        new UnitBlueprint { name = "Grey" }.Spawn(new Vector3(0f, 0.5f, 10f), Quaternion.identity, Team.Neutral, out Unit neutral);
        TeamFlipHitEffect flip = new GameObject("shot").AddComponent<TeamFlipHitEffect>();
        flip.DoEffect(new HitData { transform = neutral.data.mainRig.transform });
        // The shot has no TeamHolder of its own; hitting units[0] moves it from Red to Blue, which
        // leaves units[1] as Red's only unit.
        flip.DoEffect(new HitData { transform = units[0].data.mainRig.transform });
        Assert.Equal((Team.Neutral, Team.Blue), (neutral.Team, units[0].Team));
        Assert.Equal(new[] { units[1] }, Teams.GetWinConditionTeamUnits(Team.Red));
        // Red still has a unit after the flip, so no winner is named.
        Assert.DoesNotContain("winner", Log);
    }

    [Fact]
    public void SwapGunMovesNobodyWhenTheHitUnitIsDead()
    {
        Load();
        List<Unit> units = Fight("Swap Gun", distance: 40f);
        Vector3 shooter = Pos(units[0]), target = Pos(units[1]);
        GameObject shot = new GameObject("shot");
        shot.AddComponent<TeamHolder>().spawner = units[0].gameObject;
        units[1].data.healthHandler.Die(null);
        // The dead target makes the swap do nothing, and both units stay exactly where they were.
        shot.AddComponent<swaplocshitfx>().DoEffect(new HitData { transform = units[1].data.mainRig.transform });
        Assert.Equal((shooter, target), (Pos(units[0]), Pos(units[1])));
    }

    [Fact]
    public void GravityGunLeavesAPropBeyondTheGrabDistanceAndGrabsTheUnit()
    {
        // A grab distance of 1.4 leaves the prop out of reach, so the gun takes the enemy unit
        // instead.
        Load("[Grav Gun]\ntoyboxgrabdist = 1.4\n");
        Unit enemy = Fight("Gravity Gun", distance: 10f, props: 1)[1];
        Assert.True(Until(() => enemy.GetComponent<gravpuntguy>() != null, 0.5f));
        Assert.Null(Object.FindObjectsOfType<ToyBuilding>()[0].GetComponent<gravpuntprop>());
    }
}
