// Loading: the plug-in waits for the database, reads its config and registers its weapons and bullets.
using System.Collections.Generic;
using System.IO;
using Landfall.TABS;
using TraversalWeapons;
using UnityEngine;
using Xunit;

public class LoadingTests : Run
{
    [Fact]
    public void RegistersTheSevenWeaponsWithTheirSettingsAndLeavesTheGamesPrefabs()
    {
        Load();
        // The order of this array gives each weapon its GUID, so index 0, Unit Shooter, is
        // expected as 1.
        string[] names = { "Unit Shooter", "Gravity Gun", "Color Flipper", "Swap Gun", "Fireball (straight)", "MG42 (no laydown)", "M2 (no laydown)" };
        for (int i = 0; i < names.Length; i++)
        {
            WeaponItem item = C<WeaponItem>(Weapon(names[i]));
            Assert.Equal(new DatabaseID(738201500, i + 1), item.Entity.GUID);
            // Single fails unless the weapon has exactly one tag.
            CharacterItem.Tag tag = Assert.Single(item.tags);
            Assert.Equal((CharacterItem.TagType.Item, "Turtle's Gear & Stuff"), (tag.tagType, tag.value));
        }
        RangeWeapon shooter = C<RangeWeapon>(Weapon("Unit Shooter")), grav = C<RangeWeapon>(Weapon("Gravity Gun"));
        // The two weapons with an extra component spawn no objects of their own.
        Assert.Equal((1.5f, 30f, 0), (shooter.internalCooldown, shooter.maxRange, shooter.numberOfObjects));
        Assert.Equal((2f, 25f, 0), (grav.internalCooldown, grav.maxRange, grav.numberOfObjects));
        Assert.NotNull(C<deddudecannon>(shooter.gameObject));
        Assert.NotNull(C<GravityGun>(grav.gameObject));
        // Weapons with an extra component leave their shots unregistered.
        Assert.Null(Shot(1001));
        Assert.Null(Shot(1002));

        RangeWeapon flipper = C<RangeWeapon>(Weapon("Color Flipper")), swap = C<RangeWeapon>(Weapon("Swap Gun"));
        Assert.Equal((1.5f, 25f), (flipper.internalCooldown, flipper.maxRange));
        // Same checks identity, so the weapon must spawn exactly the registered projectile, not
        // some other copy.
        Assert.Same(flipper.ObjectToSpawn, Shot(1003));
        Assert.Same(swap.ObjectToSpawn, Shot(1004));
        // The friendly flag sets both team fields at once: the flipper's shot always hits
        // teammates, and the swap gun's shot ignores them.
        foreach (var (weapon, effect, friendly, color) in new[] { (flipper, typeof(TeamFlipHitEffect), true, new Color(.5f, 0f, 1f)), (swap, typeof(swaplocshitfx), false, new Color(0f, 1f, 1f)) })
        {
            GameObject shot = weapon.ObjectToSpawn;
            ProjectileHit hit = C<ProjectileHit>(shot);
            Assert.Equal((0f, 0f, friendly, !friendly), (hit.damage, hit.force, hit.alwaysHitTeamMates, hit.ignoreTeamMates));
            // No damage, no force, and every spawn and event list empty, so only the plug-in's
            // effect acts on a hit.
            Assert.Equal((0, 0, 0), (hit.objectsToSpawn.Length, hit.hitEvents.Length, hit.onUnitsEvent.Length));
            // Exactly two hit effects, in this order: the sound, then the weapon's own effect.
            Assert.Equal(new[] { typeof(ProjectileSound), effect }, System.Array.ConvertAll(shot.GetComponentsInChildren<ProjectileHitEffect>(true), e => e.GetType()));
            Assert.Null(C<CollisionWeaponEffect>(shot));
            Assert.Equal((0f, 0f), (C<CollisionWeapon>(shot).damage, C<CollisionWeapon>(shot).onImpactForce));
            Assert.Equal(60f, C<MoveTransform>(shot).selfImpulse.z);
            // The shot and the weapon's own particles both use the weapon's colour at double size.
            foreach (ParticleSystem particles in new[] { C<ParticleSystem>(shot), C<ParticleSystem>(weapon.gameObject) })
            {
                Near(color, particles.startColor);
                Assert.Equal(2f, particles.startSizeMultiplier);
            }
            TrailRenderer trail = C<TrailRenderer>(shot);
            // The trail starts at the colour and fades to the same colour with zero alpha.
            Assert.Equal((color, new Color(color.r, color.g, color.b, 0f)), (trail.startColor, trail.endColor));
        }

        GameObject fireball = Shot(1005);
        Assert.Same(C<RangeWeapon>(Weapon("Fireball (straight)")).ObjectToSpawn, fireball);
        // The straight fireball has gravity, upward force and range compensation at zero on every
        // part, so it flies level.
        Assert.Equal((0f, 0f, 0f, false), (C<MoveTransform>(fireball).gravity, C<MoveTransformMissile>(fireball).upForce, C<Compensation>(fireball).upwardsRangeCompensation, C<Rigidbody>(fireball).useGravity));
        // i runs 6 and 7, picking names[5] and names[6], the two no-laydown guns, and shots 1006
        // and 1007.
        for (int i = 6; i <= 7; i++)
        {
            GameObject gun = Weapon(names[i - 1]);
            Assert.Same(C<RangeWeapon>(gun).ObjectToSpawn, Shot(1000 + i));
            Assert.Null(C<WeaponAnimation>(gun));
            Assert.Null(C<WeaponForceAnimation>(gun));
        }
        Assert.Contains("[Info   :Turtle's Gear] MG42 (no laydown) shootEvent caldada WeaponAnimation.PlayAnimation", Log);

        // The game's own prefabs keep their values.
        GameObject apex = Weapon("Neon Annihilation Apex 01"), gameShot = C<RangeWeapon>(apex).ObjectToSpawn;
        // The game's weapon keeps its own entity name and tag, so the plug-in's copies did not
        // change the prefab they came from.
        Assert.Equal(("WEAPON_NEON_ANNIHILATION_APEX_01", "Neon"), (C<WeaponItem>(apex).Entity.Name, C<WeaponItem>(apex).tags[0].value));
        Assert.Equal((60f, 1, 30f), (C<ProjectileHit>(gameShot).damage, C<ProjectileHit>(gameShot).objectsToSpawn.Length, C<MoveTransform>(gameShot).selfImpulse.z));
        Assert.Equal(2, gameShot.GetComponentsInChildren<ProjectileHitEffect>(true).Length);
        Assert.NotNull(C<WeaponAnimation>(Weapon("MG42")));
        // The original staff keeps gravity 9.81 while its straight copy has 0.
        Assert.Equal(9.81f, C<MoveTransform>(C<RangeWeapon>(Weapon("Fireball Staff")).ObjectToSpawn).gravity);
    }

    [Fact]
    public void RegistersTheFourBulletsWithoutDrop()
    {
        Load();
        // This order maps to shots 2001 to 2004.
        string[] sources = { "M1911 Bullet", "PPSh Bullet", "M16 Bullet", "M2 Bullet" };
        for (int i = 0; i < sources.Length; i++)
        {
            GameObject bullet = Shot(2001 + i);
            Assert.Equal(sources[i] + " (no drop) (TG&S)", C<ProjectileEntity>(bullet).Entity.Name);
            Assert.Equal(0f, C<MoveTransform>(bullet).gravity);
        }
        // The game's M2 shot keeps gravity 2; only the copy loses its drop.
        Assert.Equal(2f, C<MoveTransform>(C<RangeWeapon>(Weapon("M2")).ObjectToSpawn).gravity);
    }

    [Fact]
    public void WritesTheGravGunSettingsAndReadsThemBackIntoWhatTheyBind()
    {
        Load();
        string file = Path.Combine(configDir, "lanretro.turtlegear.cfg"), text = File.ReadAllText(file);
        Assert.Contains("[Grav Gun]", text);
        // Each setting is written with its description and default above it.
        Assert.Contains("## how close the projectile must be to get caught\n# Default value: 30\ntheprojcatchdist = 30", text);
        // The value from the config lands in a static field that the weapon scripts read.
        Assert.Equal(60f, gravpuntguy.unitlaunch);

        // The whole file is replaced, so the second Load sees only these values.
        File.WriteAllText(file, "[Grav Gun]\nunitlaunch = 61.5\ntoyboxlaunch = 72\ngravgundist = 12\ntoyboxgrabdist = 4\nhowmanycanhold = 2\ncatchproj = false\ntheprojcatchdist = 9\n");
        Load();
        // Each key feeds a different static field: toyboxgrabdist goes to gravpuntprop,
        // howmanycanhold goes to GravityGun.howmanyitcanbehold, and catchproj and theprojcatchdist
        // go to gravcatchproj.
        Assert.Equal((61.5f, 72f, 4f, 2, false, 9f), (gravpuntguy.unitlaunch, gravpuntguy.toyboxlaunch, gravpuntprop.toyboxgrabdist, GravityGun.howmanyitcanbehold, gravcatchproj.catchon, gravcatchproj.catchrang));
        // gravgundist is applied to the weapon's range, not to a static field.
        Assert.Equal(12f, C<RangeWeapon>(Weapon("Gravity Gun")).maxRange);
        // Reading the file back keeps the user's value instead of resetting it to the default.
        Assert.Contains("gravgundist = 12", File.ReadAllText(file));
    }

    [Fact]
    public void AMissingSourceGivesTheWarningWithNearNamesAndTheRestStillRegister()
    {
        // Two sources are left out: one weapon and one bullet.
        Load(null, "Neon Break Blaster", "M2 Bullet");
        // The search term is lowercased with its spaces removed, and the list after the colon is
        // empty because nothing matches.
        Assert.Contains("[Warning:Turtle's Gear] weapon names with neonbreakblaster in them: \n", Log);
        Assert.Contains("[Warning:Turtle's Gear] couldnt find Neon Break Blaster so Swap Gun non ooooooooo :(", Log);
        // For a bullet, the near-name list can name one of the plug-in's own projectiles.
        Assert.Contains("[Warning:Turtle's Gear] proj  names with m2  in them: M2 (no laydown) Shoot ee ", Log);
        Assert.Contains("[Warning:Turtle's Gear] couldnt find M2 Bullet so M2 Bullet (no drop) (TG&S) iaeja8rha0y8rgvaw8 :(", Log);
        // Only the items built from a missing source are skipped.
        Assert.Null(Weapon("Swap Gun"));
        Assert.Null(Shot(2004));
        // The other weapon and bullet from the same load still register.
        Assert.NotNull(Weapon("M2 (no laydown)"));
        Assert.NotNull(Shot(2003));
    }

    [Fact]
    public void LooksUpWeaponsExactlyOrFuzzilyAndBulletsSquished()
    {
        Load();
        // Both lookups are private methods of the plug-in, reached through Call.
        GameObject Gun(string name, bool fuzzy) => (GameObject)Call("findwepon", name, fuzzy);
        GameObject Bullet(string name) => (GameObject)Call("findbulletlol", name);
        // Exact: the English text in any case, else the entity name when there is no text.
        Assert.Equal("NeonTeslaTorrent", Gun("neon TESLA torrent", false).name);
        Assert.Equal("Gravity Gun", Gun("gravity gun", false).name);
        // The entity name is not matched when the weapon has English text.
        Assert.Null(Gun("WEAPON_NEON_TESLA_TORRENT", false));
        // A part of a name is found only by the fuzzy rule, and otherwise listed.
        Assert.Null(Gun("Tesla", false));
        // The failed exact lookup logs the weapons that contain the lowercased term.
        Assert.Contains("weapon names with tesla in them: Neon Tesla Torrent\n", Log);
        Assert.Equal("NeonTeslaTorrent", Gun("Tesla", true).name);
        // Bullets: squished prefab, display, entity or English name, then the first containing one.
        Assert.Equal("M1911Bullet", Bullet("m1911-BULLET").name);
        Assert.Equal("M16Bullet", Bullet("projectile m16 bullet").name);
        // A part of a name is enough for bullets: the first one that contains it is returned.
        Assert.Equal("PPShBullet", Bullet("ppsh").name);
        // With no match the list is logged empty and null is returned.
        Assert.Null(Bullet("Laser Beam"));
        Assert.Contains("proj  names with laser  in them: \n", Log);
    }
}
