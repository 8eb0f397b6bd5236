/*
 * Registers extra weapons, bullets that do not drop and a variant of reaper wings in the game's
 * content database by cloning existing assets and editing the copies. Awake starts a coroutine
 * that waits for the database and creates a hidden, inactive holder object. It then runs every
 * weapon definition through addweaponnn and every bullet definition through addbulletttt, and
 * finally builds the wings. Each source asset is found by name matching, cloned under the holder,
 * given a new DatabaseID and written directly into private lookup dictionaries fetched by
 * reflection. Entries whose source asset or required component is missing are logged and skipped
 * without stopping the rest.
 */
using BepInEx;
using BepInEx.Configuration;
using DM;
using Landfall.TABS;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace TraversalWeapons
{
    /// <summary>
    /// soft dependency: loads after lanretro.traversaljump when it is present but does not require
    /// it.
    /// </summary>
    [BepInPlugin("lanretro.turtlegear", "Turtle's Gear", "1.0.0")]
    [BepInDependency("lanretro.traversaljump", BepInDependency.DependencyFlags.SoftDependency)]
    public class theweaponmod : BaseUnityPlugin
    {
        /// <summary>
        /// Weapon recipes, used in list order. Each localid becomes the second part of the weapon's
        /// DatabaseID, and 1000 plus localid becomes its registered projectile's ID. For example,
        /// Gravity Gun with localid 2 gets weapon ID (738201500, 2) and projectile ID (738201500,
        /// 1002), so localids must stay unique across this list.
        /// </summary>
        private List<weapondef> weapondefs = new List<weapondef>
        {
            new weapondef
            {
                // With howmanyprojjj 0 the cloned RangeWeapon gets numberOfObjects 0. Because
                // dacompone is set, the projectile copy is not registered and the weapon clone
                // gets a deadunitshooterrr component added.
                name = "Unit Shooter",
                localid = 1,
                whatweaponcloneee = "Neon Tesla Torrent",
                cooldown = 1.5f,
                range = 30f,
                howmanyprojjj = 0,
                dacompone = typeof(deadunitshooterrr)
            },
            new weapondef
            {
                name = "Gravity Gun",
                localid = 2,
                whatweaponcloneee = "Neon Plasma Pulses",
                cooldown = 2f,
                range = 25f,
                howhardhittt = 5f,
                howhardflingg = 90000f,
                howfastshotttt = 2f,
                damuzcolourr = new Color(1f, 0.5f, 0f),
                howbigmuzlpart = 2f,
                nukethehiteffectsss = true
            },
            new weapondef
            {
                name = "Color Flipper",
                localid = 3,
                whatweaponcloneee = "Neon Annihilation Apex 01",
                cooldown = 1.5f,
                range = 25f,
                howhardhittt = 0f,
                howhardflingg = 0f,
                howfastshotttt = 2f,
                damuzcolourr = new Color(0.5f, 0f, 1f),
                howbigmuzlpart = 2f,
                nukethehiteffectsss = true,
                hitteammatesss = true,
                hiteffectcomp = typeof(daflipeffec)
            },
            new weapondef
            {
                name = "Swap Gun",
                localid = 4,
                whatweaponcloneee = "Neon Break Blaster",
                cooldown = 2f,
                range = 30f,
                howhardhittt = 0f,
                howhardflingg = 0f,
                howfastshotttt = 2f,
                damuzcolourr = new Color(0f, 1f, 1f),
                howbigmuzlpart = 2f,
                nukethehiteffectsss = true,
                hiteffectcomp = typeof(daswapeffec)
            },
            new weapondef
            {
                name = "Fireball (straight)",
                localid = 5,
                whatweaponcloneee = "Fireball",
                dafuzmatc = true,
                bettaarcc = true
            },
            new weapondef
            {
                name = "MG42 (no laydown)",
                localid = 6,
                whatweaponcloneee = "MG42",
                wehateforcedlaydownss = true
            },
            new weapondef
            {
                name = "M2 (no laydown)",
                localid = 7,
                whatweaponcloneee = "M2",
                wehateforcedlaydownss = true
            },
        };

        /// <summary>
        /// Bullet recipes handled by addbulletttt. Each clone is registered as a projectile with ID
        /// 2000 plus localid, so the M2 entry (localid 4) lands at (738201500, 2004), clear of the
        /// 1000 range used by weapon projectiles.
        /// </summary>
        private List<dabulletsaeae> dastuffofbullet = new List<dabulletsaeae>
        {
            new dabulletsaeae
            {
                // whatbullefromm is the search text given to findthebulletttt, and name is used
                // for both the clone's GameObject and its entity.
                name = "M1911 Bullet (no drop) (TG&S)",
                localid = 1,
                whatbullefromm = "M1911 Bullet"
            },
            new dabulletsaeae
            {
                name = "PPSh Bullet (no drop) (TG&S)",
                localid = 2,
                whatbullefromm = "PPSh Bullet"
            },
            new dabulletsaeae
            {
                name = "M16 Bullet (no drop) (TG&S)",
                localid = 3,
                whatbullefromm = "M16 Bullet"
            },
            new dabulletsaeae
            {
                name = "M2 Bullet (no drop) (TG&S)",
                localid = 4,
                whatbullefromm = "M2 Bullet"
            },
        };

        /// <summary>
        /// Inactive holder that every clone is parented under. It is created in addwhenre before
        /// any clone is made, so the add methods must not run earlier.
        /// </summary>
        private GameObject thepoolll;

        /// <summary>
        /// Only starts the coroutine, because the content database may not exist yet when the
        /// plugin wakes; all registration is deferred.
        /// </summary>
        private void Awake()
        {
            base.StartCoroutine(addwhenre());
        }

        private IEnumerator addwhenre()
        {
            // Polls once per frame until the database singleton exists. There is no timeout, so if
            // it never appears nothing is registered.
            while (ContentDatabase.Instance() == null)
            {
                yield return null;
            }
            thepoolll = new GameObject("daturtweaponpoe");
            // Deactivated before any child is added. Clones instantiated under an inactive parent
            // are inactive in the hierarchy, so their scripts do not start while they sit here as
            // templates.
            thepoolll.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(thepoolll);
            // DontSave keeps the holder out of saved scenes, while DontDestroyOnLoad keeps it and
            // its clones alive across scene changes.
            thepoolll.hideFlags = HideFlags.DontSave;
            // Weapons go first, then bullets, then wings. Each pass only needs the holder and the
            // database, so one failing entry does not block the others.
            foreach (weapondef def in weapondefs)
            {
                addweaponnn(def);
            }
            foreach (dabulletsaeae def2 in dastuffofbullet)
            {
                addbulletttt(def2);
            }
            //custom reaperwings lol
            addreaperwingsss();
        }

        /// <summary>
        /// Looks for the first weapon that has a ReaperWings anywhere in its children, or failing
        /// that the first character prop. It clones that asset, swaps each ReaperWings for a
        /// dareaperwingsss holding the same references, curves and arm renderers, and registers the
        /// clone with ID (738201500, 3001) in the lookup matching where the source came from.
        /// </summary>
        private void addreaperwingsss()
        {
            LandfallContentDatabase thedatabaseee = ContentDatabase.Instance().LandfallContentDatabase;
            GameObject gameObject = null;
            // Records which list supplied the source, so the clone is registered as a prop rather
            // than a weapon.
            bool thereerrprop = false;
            foreach (GameObject weaponnn in thedatabaseee.GetWeapons())
            {
                if (weaponnn != null && weaponnn.GetComponentInChildren<ReaperWings>(true) != null)
                {
                    gameObject = weaponnn;
                    break;
                }
            }
            // Props are searched only when no weapon matched.
            if (gameObject == null)
            {
                foreach (GameObject prop in thedatabaseee.GetCharacterProps())
                {
                    if (prop != null && prop.GetComponentInChildren<ReaperWings>(true) != null)
                    {
                        gameObject = prop;
                        thereerrprop = true;
                        break;
                    }
                }
            }
            if (gameObject == null)
            {
                base.Logger.LogWarning("couldnt find anything with ReaperWings on it so no stabby wings :(");
                return;
            }
            GameObject thewingggs = UnityEngine.Object.Instantiate(gameObject, thepoolll.transform);
            thewingggs.name = "Reaper Wings (Stab All)";
            // CharacterItem is required because its Entity carries the name and ID used for
            // registration.
            CharacterItem thecrapp = thewingggs.GetComponentInChildren<CharacterItem>(true);
            if (thecrapp == null)
            {
                UnityEngine.Object.Destroy(thewingggs);
                base.Logger.LogWarning("the reaper wings thing has no CharacterItem on it so no stabby wings :(");
                return;
            }
            // Replaces any existing tags with a single Mod tag rather than appending to them.
            thecrapp.tags = new List<CharacterItem.Tag>
            {
                new CharacterItem.Tag
                {
                    tagType = CharacterItem.TagType.Mod,
                    value = "Turtle's Gear & Stuff"
                }
            };
            thecrapp.Entity.Name = "Reaper Wings (Stab All)";
            thecrapp.Entity.GUID = new DatabaseID(738201500, 3001);
            // Every ReaperWings in the clone, including those on inactive children, has its
            // settings copied before removal. armRenderers is private, so it is read through
            // getprivatefield.
            foreach (ReaperWings reaperrr in thewingggs.GetComponentsInChildren<ReaperWings>(true))
            {
                dareaperwingsss stabbywingsss = reaperrr.gameObject.AddComponent<dareaperwingsss>();
                stabbywingsss.swingreffff = reaperrr.swingRef;
                stabbywingsss.hitreffff = reaperrr.hitRef;
                stabbywingsss.howfarreachhh = reaperrr.reachCurve;
                stabbywingsss.gobacktoholdddd = reaperrr.goBackToHoldCurve;
                stabbywingsss.gobacktoholdfollowwww = reaperrr.goBackToHoldCurveFollowMainRigAmount;
                stabbywingsss.thethrowwwcurve = reaperrr.throwCurve;
                stabbywingsss.armrendererss = theweaponmod.getprivatefield<Renderer[]>(reaperrr, "armRenderers");
                // DestroyImmediate removes the original component at once; Destroy would leave it
                // in place until the end of the frame alongside its replacement.
                UnityEngine.Object.DestroyImmediate(reaperrr);
            }
            // The clone goes into both the asset loader's lookup and the weapon or prop lookup.
            // Indexer assignment overwrites any entry already holding this ID instead of throwing.
            Dictionary<DatabaseID, UnityEngine.Object> thebaseeee = theweaponmod.getprivatefield<Dictionary<DatabaseID, UnityEngine.Object>>(
                ContentDatabase.Instance().AssetLoader, "m_nonStreamableAssets");
            Dictionary<DatabaseID, GameObject> thelooksup = theweaponmod.getprivatefield<Dictionary<DatabaseID, GameObject>>(
                thedatabaseee, thereerrprop ? "m_characterProps" : "m_weapons");
            thebaseeee[thecrapp.Entity.GUID] = thewingggs;
            thelooksup[thecrapp.Entity.GUID] = thewingggs;
            base.Logger.LogInfo("Reaper Wings (Stab All) is now a " + (thereerrprop ? "prop" : "weapon") + " cuz of turtle's weapons mod, it stabs everyone now");
        }

        /// <summary>
        /// Clones the bullet found by findthebulletttt, renames it and gives it ID 2000 plus
        /// localid. It then sets gravity to zero on every MoveTransform and registers the clone in
        /// the asset loader and projectile lookups.
        /// </summary>
        private void addbulletttt(dabulletsaeae def)
        {
            GameObject gameObject = findthebulletttt(def.whatbullefromm);
            if (gameObject == null)
            {
                base.Logger.LogWarning("couldnt find " + def.whatbullefromm + " so " + def.name + " is not happening :(");
                return;
            }
            GameObject boluttvv = UnityEngine.Object.Instantiate(gameObject, thepoolll.transform);
            boluttvv.name = def.name;
            ProjectileEntity theprojopneeee = boluttvv.GetComponentInChildren<ProjectileEntity>(true);
            // A clone without ProjectileEntity has no Entity to name or identify it, so it is
            // destroyed without a log message.
            if (theprojopneeee == null)
            {
                UnityEngine.Object.Destroy(boluttvv);
                return;
            }
            theprojopneeee.Entity.Name = def.name;
            theprojopneeee.Entity.GUID = new DatabaseID(738201500, 2000 + def.localid);
            // Zero gravity on MoveTransform is what stops these bullets from dropping; other
            // movement values stay as cloned.
            foreach (MoveTransform move in boluttvv.GetComponentsInChildren<MoveTransform>(true))
            {
                move.gravity = 0f;
            }
            theweaponmod.getprivatefield<Dictionary<DatabaseID, UnityEngine.Object>>(
                ContentDatabase.Instance().AssetLoader, "m_nonStreamableAssets")[theprojopneeee.Entity.GUID] = boluttvv;
            theweaponmod.getprivatefield<Dictionary<DatabaseID, GameObject>>(
                ContentDatabase.Instance().LandfallContentDatabase, "m_projectiles")[theprojopneeee.Entity.GUID] = boluttvv;
            base.Logger.LogInfo(def.name + " is now a bullet that doesnt fall cuz of turtle's weapons mod");
        }

        /// <summary>
        /// Searches every projectile for namehassss after squishitttt normalization. For each
        /// projectile it gathers the GameObject name, DisplayName, Entity.Name and the English text
        /// keyed by Entity.Name. A candidate equal to the normalized target returns at once;
        /// otherwise the first projectile with a candidate containing the target is kept as a
        /// fallback. For "M2 Bullet" the target is "m2bullet".
        /// </summary>
        private GameObject findthebulletttt(string namehassss)
        {
            string value = squishitttt(namehassss);
            // The normalized first word ("m2" for "M2 Bullet") is used only to collect up to 20
            // related names for the warning when nothing matches.
            string value2 = squishitttt(namehassss.Split(' ')[0]);
            // English text table keyed by entity name, so display text can be compared as well as
            // internal names.
            Dictionary<string, string> language = Localizer.GetLanguage(Localizer.Language.English);
            GameObject gameObject = null;
            List<string> list = new List<string>();
            foreach (GameObject gameObject2 in ContentDatabase.Instance().LandfallContentDatabase.GetProjectiles())
            {
                if (!(gameObject2 == null))
                {
                    List<string> list2 = new List<string>();
                    list2.Add(gameObject2.name);
                    ProjectileEntity componentInChildren = gameObject2.GetComponentInChildren<ProjectileEntity>(true);
                    if (componentInChildren != null && componentInChildren.Entity != null)
                    {
                        list2.Add(componentInChildren.DisplayName);
                        list2.Add(componentInChildren.Entity.Name);
                        string item;
                        if (!string.IsNullOrEmpty(componentInChildren.Entity.Name) && language.TryGetValue(componentInChildren.Entity.Name, out item))
                        {
                            list2.Add(item);
                        }
                    }
                    foreach (string text in list2)
                    {
                        string text2 = squishitttt(text);
                        // Candidates that normalize to nothing, such as null names, are ignored.
                        if (text2.Length != 0)
                        {
                            if (text2 == value)
                            {
                                return gameObject2;
                            }
                            if (gameObject == null && text2.Contains(value))
                            {
                                gameObject = gameObject2;
                            }
                            if (list.Count < 20 && text2.Contains(value2))
                            {
                                list.Add(text);
                            }
                        }
                    }
                }
            }
            // The substring fallback is returned only after the whole list is scanned, so an exact
            // match later in the list wins over an earlier partial one.
            if (gameObject != null)
            {
                return gameObject;
            }
            base.Logger.LogWarning("projectile names with " + value2 + " in them: " + string.Join(" | ", list.ToArray()));
            return null;
        }

        /// <summary>
        /// Lowercases the input and keeps only letters and digits, so spaces, punctuation and case
        /// do not affect matching. "M2 Bullet" becomes "m2bullet", and "Fireball (straight)"
        /// becomes "fireballstraight". Null or empty input gives an empty string.
        /// </summary>
        private static string squishitttt(string thestringgg)
        {
            if (string.IsNullOrEmpty(thestringgg))
            {
                return "";
            }
            StringBuilder stringBuilder = new StringBuilder();
            string text = thestringgg;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (char.IsLetterOrDigit(c))
                {
                    stringBuilder.Append(char.ToLowerInvariant(c));
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Builds one weapon from a weapondef. It clones the source under the holder and sets the
        /// name, Mod tag and ID (738201500, localid), then applies cooldown and range. Next it
        /// clones and edits the RangeWeapon projectile, restyles particles, optionally strips
        /// laydown animations and adds dacompone. Registration comes last, and failures before it
        /// log and return without touching the database.
        /// </summary>
        private void addweaponnn(weapondef def)
        {
            // dafuzmatc lets a partial name match through; without it only a case-insensitive
            // exact English name is accepted.
            GameObject gameObject = findtheweaponnn(def.whatweaponcloneee, def.dafuzmatc);
            if (gameObject == null)
            {
                base.Logger.LogWarning("couldnt find " + def.whatweaponcloneee + " so " + def.name + " is not happening :(");
                return;
            }
            GameObject thenworeenvvv = UnityEngine.Object.Instantiate(gameObject, thepoolll.transform);
            thenworeenvvv.name = def.name;
            WeaponItem theweapppoitemmm = thenworeenvvv.GetComponentInChildren<WeaponItem>(true);
            global::Weapon theweapppponnnn = thenworeenvvv.GetComponentInChildren<global::Weapon>(true);
            // Both components are required: WeaponItem supplies the Entity used for naming and
            // registration, and Weapon holds the cooldown and range being changed.
            if (theweapppoitemmm == null || theweapppponnnn == null)
            {
                UnityEngine.Object.Destroy(thenworeenvvv);
                base.Logger.LogWarning(def.whatweaponcloneee + " has no WeaponItem or Weapon on it so " + def.name + " is not happening :(");
                return;
            }
            theweapppoitemmm.tags = new List<CharacterItem.Tag>
            {
                new CharacterItem.Tag
                {
                    tagType = CharacterItem.TagType.Mod,
                    value = "Turtle's Gear & Stuff"
                }
            };
            theweapppoitemmm.Entity.Name = def.name;
            theweapppoitemmm.Entity.GUID = new DatabaseID(738201500, def.localid);
            // A NaN in cooldown, range, damage or force means the source weapon's value is kept.
            if (!float.IsNaN(def.cooldown))
            {
                theweapppponnnn.internalCooldown = def.cooldown;
            }
            if (!float.IsNaN(def.range))
            {
                theweapppponnnn.maxRange = def.range;
            }
            // Projectile edits apply only to a RangeWeapon; other weapons get only the cooldown,
            // range and particle changes.
            RangeWeapon rangeWeapon = theweapppponnnn as RangeWeapon;
            if (rangeWeapon != null)
            {
                // A negative count leaves the source's numberOfObjects unchanged, while zero is
                // applied, as in Unit Shooter.
                if (def.howmanyprojjj >= 0)
                {
                    rangeWeapon.numberOfObjects = def.howmanyprojjj;
                }
                // The projectile is copied rather than edited in place, because the clone's
                // ObjectToSpawn still points at the game's own prefab, and edits there would also
                // change the original weapon.
                if (rangeWeapon.ObjectToSpawn != null)
                {
                    GameObject gameObject2 = UnityEngine.Object.Instantiate(rangeWeapon.ObjectToSpawn, thepoolll.transform);
                    gameObject2.name = def.name + " Shoot";
                    ProjectileEntity projectileEntity = gameObject2.GetComponentInChildren<ProjectileEntity>(true);
                    if (projectileEntity != null)
                    {
                        projectileEntity.Entity.Name = def.name + " Shoot";
                        // A fresh ID is generated here. It is replaced by 1000 plus localid below
                        // if the projectile gets registered.
                        projectileEntity.Entity.GenerateNewID();
                    }
                    foreach (ProjectileHit projectileHit in gameObject2.GetComponentsInChildren<ProjectileHit>(true))
                    {
                        if (!float.IsNaN(def.howhardhittt))
                        {
                            projectileHit.damage = def.howhardhittt;
                        }
                        if (!float.IsNaN(def.howhardflingg))
                        {
                            projectileHit.force = def.howhardflingg;
                        }
                        // Team hits are forced from both sides: alwaysHitTeamMates is turned on
                        // and ignoreTeamMates is turned off.
                        if (def.hitteammatesss)
                        {
                            projectileHit.alwaysHitTeamMates = true;
                            projectileHit.ignoreTeamMates = false;
                        }
                        // The empty arrays drop the source projectile's spawned objects and hit
                        // events but keep its damage and force.
                        if (def.nukethehiteffectsss)
                        {
                            projectileHit.objectsToSpawn = new ObjectToSpawn[0];
                            projectileHit.hitEvents = new HitEvents[0];
                            projectileHit.onUnitsEvent = new HitEvents[0];
                        }
                    }
                    foreach (CollisionWeapon collisionWeapon in gameObject2.GetComponentsInChildren<CollisionWeapon>(true))
                    {
                        if (!float.IsNaN(def.howhardhittt))
                        {
                            collisionWeapon.damage = def.howhardhittt;
                        }
                        if (!float.IsNaN(def.howhardflingg))
                        {
                            collisionWeapon.onImpactForce = def.howhardflingg;
                        }
                    }
                    if (def.nukethehiteffectsss)
                    {
                        foreach (ProjectileHitEffect projectileHitEffect in gameObject2.GetComponentsInChildren<ProjectileHitEffect>(true))
                        {
                            // Sound and bounce effects are kept. Every other ProjectileHitEffect
                            // and every CollisionWeaponEffect is removed immediately, so the
                            // lookups and added components that follow see the stripped prefab.
                            if (!(projectileHitEffect is ProjectileSound) && !(projectileHitEffect is ProjectileBounce))
                            {
                                UnityEngine.Object.DestroyImmediate(projectileHitEffect);
                            }
                        }
                        foreach (CollisionWeaponEffect collisionWeaponEffect in gameObject2.GetComponentsInChildren<CollisionWeaponEffect>(true))
                        {
                            UnityEngine.Object.DestroyImmediate(collisionWeaponEffect);
                        }
                    }
                    // Added after the removal pass so the custom hit component is not stripped
                    // with the game's effects. It goes on the GameObject of the first
                    // ProjectileHit found.
                    if (def.hiteffectcomp != null)
                    {
                        ProjectileHit projectileHit2 = gameObject2.GetComponentInChildren<ProjectileHit>(true);
                        if (projectileHit2 != null)
                        {
                            projectileHit2.gameObject.AddComponent(def.hiteffectcomp);
                        }
                    }
                    // selfImpulse is multiplied, not set, so howfastshotttt 2 doubles the cloned
                    // launch impulse.
                    foreach (MoveTransform moveTransform in gameObject2.GetComponentsInChildren<MoveTransform>(true))
                    {
                        moveTransform.selfImpulse *= def.howfastshotttt;
                    }
                    if (def.bettaarcc)
                    {
                        makeitstraighttt(gameObject2);
                    }
                    // Particle and trail restyling runs on the projectile copy here and on the
                    // weapon clone further down.
                    makdamuzeffebetterr(gameObject2, def);
                    // Pointing ObjectToSpawn at the edited copy is what makes the new weapon fire
                    // it.
                    rangeWeapon.ObjectToSpawn = gameObject2;
                    // The projectile is registered only when no dacompone is set; otherwise it
                    // keeps the generated ID and stays out of the lookups.
                    if (def.dacompone == null && projectileEntity != null)
                    {
                        projectileEntity.Entity.GUID = new DatabaseID(738201500, 1000 + def.localid);
                        theweaponmod.getprivatefield<Dictionary<DatabaseID, UnityEngine.Object>>(ContentDatabase.Instance().AssetLoader, "m_nonStreamableAssets")[projectileEntity.Entity.GUID] = gameObject2;
                        theweaponmod.getprivatefield<Dictionary<DatabaseID, GameObject>>(ContentDatabase.Instance().LandfallContentDatabase, "m_projectiles")[projectileEntity.Entity.GUID] = gameObject2;
                    }
                }
            }
            makdamuzeffebetterr(thenworeenvvv, def);
            if (def.wehateforcedlaydownss)
            {
                wehateforcedlaydownssnn(thenworeenvvv, def);
            }
            // dacompone is attached to the weapon root after all other edits are done.
            if (def.dacompone != null)
            {
                thenworeenvvv.AddComponent(def.dacompone);
            }
            // Registration happens last, so only fully edited clones reach the lookups.
            LandfallContentDatabase landfallContentDatabase = ContentDatabase.Instance().LandfallContentDatabase;
            Dictionary<DatabaseID, UnityEngine.Object> value = theweaponmod.getprivatefield<Dictionary<DatabaseID, UnityEngine.Object>>(
                ContentDatabase.Instance().AssetLoader, "m_nonStreamableAssets");
            Dictionary<DatabaseID, GameObject> value2 = theweaponmod.getprivatefield<Dictionary<DatabaseID, GameObject>>(
                landfallContentDatabase, "m_weapons");
            value[theweapppoitemmm.Entity.GUID] = thenworeenvvv;
            value2[theweapppoitemmm.Entity.GUID] = thenworeenvvv;
            base.Logger.LogInfo(def.name + " is now a weapon cuz of turtle's weapons mod yayyyyyyy");
        }

        /// <summary>
        /// Restyles every ParticleSystem under the object, including inactive ones. It optionally
        /// sets the start color and multiplies start size by howbigmuzlpart and start speed by
        /// howfastaredamuzlef; these compound on current values, so a factor of 2 turns a size of
        /// 0.5 into 1. When a color is set, each TrailRenderer starts at that color and fades to
        /// the same color at zero alpha; for Gravity Gun's (1, 0.5, 0) the trail ends at (1, 0.5,
        /// 0, 0).
        /// </summary>
        private void makdamuzeffebetterr(GameObject thethinggg, weapondef def)
        {
            foreach (ParticleSystem particleSystem in thethinggg.GetComponentsInChildren<ParticleSystem>(true))
            {
                // MainModule is a struct, but writes through it reach the particle system, so
                // nothing needs to be assigned back.
                ParticleSystem.MainModule main = particleSystem.main;
                if (def.damuzcolourr.HasValue)
                {
                    main.startColor = def.damuzcolourr.Value;
                }
                main.startSizeMultiplier *= def.howbigmuzlpart;
                main.startSpeedMultiplier *= def.howfastaredamuzlef;
            }
            if (def.damuzcolourr.HasValue)
            {
                Color value = def.damuzcolourr.Value;
                foreach (TrailRenderer trailRenderer in thethinggg.GetComponentsInChildren<TrailRenderer>(true))
                {
                    trailRenderer.startColor = value;
                    trailRenderer.endColor = new Color(value.r, value.g, value.b, 0f);
                }
            }
        }

        /// <summary>
        /// Removes every vertical influence found on the projectile: MoveTransform gravity, missile
        /// upForce, upward range compensation and Rigidbody gravity. The projectile then flies in a
        /// straight line.
        /// </summary>
        private void makeitstraighttt(GameObject theprojjj)
        {
            foreach (MoveTransform moveTransform in theprojjj.GetComponentsInChildren<MoveTransform>(true))
            {
                moveTransform.gravity = 0f;
            }
            foreach (MoveTransformMissile moveTransformMissile in theprojjj.GetComponentsInChildren<MoveTransformMissile>(true))
            {
                moveTransformMissile.upForce = 0f;
            }
            foreach (Compensation compensation in theprojjj.GetComponentsInChildren<Compensation>(true))
            {
                compensation.upwardsRangeCompensation = 0f;
            }
            foreach (UnityEngine.Rigidbody rigidbody in theprojjj.GetComponentsInChildren<UnityEngine.Rigidbody>(true))
            {
                rigidbody.useGravity = false;
            }
        }

        /// <summary>
        /// Logs every component on the clone and the persistent listeners of the RangeWeapon's four
        /// attack events. It then removes every WeaponAnimation and WeaponForceAnimation, logging
        /// what each one played.
        /// </summary>
        private void wehateforcedlaydownssnn(GameObject val, weapondef def)
        {
            foreach (Component component in val.GetComponentsInChildren<Component>(true))
            {
                // Null entries are skipped before their type is read.
                if (component != null)
                {
                    base.Logger.LogInfo(def.name + " has " + component.GetType().Name + " on " + component.gameObject.name);
                }
            }
            RangeWeapon rangeWeapon = val.GetComponentInChildren<RangeWeapon>(true);
            if (rangeWeapon != null)
            {
                dumpdaeventtt(def.name, "getAttackCallEvent", rangeWeapon.getAttackCallEvent);
                dumpdaeventtt(def.name, "shootEvent", rangeWeapon.shootEvent);
                dumpdaeventtt(def.name, "shootEndEvent", rangeWeapon.shootEndEvent);
                dumpdaeventtt(def.name, "lastShotEvent", rangeWeapon.lastShotEvent);
            }
            foreach (WeaponAnimation weaponAnimation in val.GetComponentsInChildren<WeaponAnimation>(true))
            {
                base.Logger.LogInfo(def.name + " lost a WeaponAnimation that played \"" + weaponAnimation.animationName + "\"");
                // Removal is immediate, so no later lookup on the clone still finds these
                // components.
                UnityEngine.Object.DestroyImmediate(weaponAnimation);
            }
            foreach (WeaponForceAnimation weaponForceAnimation in val.GetComponentsInChildren<WeaponForceAnimation>(true))
            {
                base.Logger.LogInfo(def.name + " lost a WeaponForceAnimation with " + weaponForceAnimation.animations.Length.ToString() + " force animations");
                UnityEngine.Object.DestroyImmediate(weaponForceAnimation);
            }
        }

        /// <summary>
        /// Lists only persistent listeners, the ones stored on the asset; listeners added at
        /// runtime are not counted by GetPersistentEventCount. A listener with no target is logged
        /// as "null".
        /// </summary>
        private void dumpdaeventtt(string weaponnameee, string eventnameee, UnityEngine.Events.UnityEvent theeventtt)
        {
            for (int i = 0; i < theeventtt.GetPersistentEventCount(); i++)
            {
                UnityEngine.Object persistentTarget = theeventtt.GetPersistentTarget(i);
                base.Logger.LogInfo(string.Concat(new string[]
                {
                    weaponnameee,
                    " ",
                    eventnameee,
                    " calls ",
                    (persistentTarget != null) ? persistentTarget.GetType().Name : "null",
                    ".",
                    theeventtt.GetPersistentMethodName(i)
                }));
            }
        }

        /// <summary>
        /// Returns the first weapon whose English display name equals namehassss, ignoring case;
        /// without a translation, its entity or GameObject name is compared instead. If none
        /// matches, the first weapon whose normalized name contains the normalized target is
        /// returned, but only when fuzzyyy is true. Otherwise it returns null and logs a warning
        /// listing up to 20 partial matches.
        /// </summary>
        private GameObject findtheweaponnn(string namehassss, bool fuzzyyy)
        {
            Dictionary<string, string> language = Localizer.GetLanguage(Localizer.Language.English);
            string value = squishitttt(namehassss);
            GameObject gameObject = null;
            List<string> list = new List<string>();
            foreach (GameObject gameObject2 in ContentDatabase.Instance().LandfallContentDatabase.GetWeapons())
            {
                if (!(gameObject2 == null))
                {
                    WeaponItem componentInChildren = gameObject2.GetComponentInChildren<WeaponItem>(true);
                    // The entity name is the key into the English table; the GameObject name is
                    // used only when there is no WeaponItem.
                    string text = (componentInChildren != null) ? componentInChildren.Entity.Name : gameObject2.name;
                    string text2;
                    if (!language.TryGetValue(text, out text2))
                    {
                        text2 = text;
                    }
                    // The exact comparison uses the text as it stands, so spacing and punctuation
                    // must match; only case is ignored.
                    if (text2.ToLowerInvariant() == namehassss.ToLowerInvariant())
                    {
                        return gameObject2;
                    }
                    string text3 = squishitttt(text2);
                    if (text3.Length != 0)
                    {
                        if (gameObject == null && text3.Contains(value))
                        {
                            gameObject = gameObject2;
                        }
                        if (list.Count < 20 && text3.Contains(value))
                        {
                            list.Add(text2);
                        }
                    }
                }
            }
            if (fuzzyyy && gameObject != null)
            {
                return gameObject;
            }
            base.Logger.LogWarning("weapon names with " + value + " in them: " + string.Join(" | ", list.ToArray()));
            return null;
        }

        /// <summary>
        /// Reads a field by name, searching base classes too, and casts the value to T. It returns
        /// default(T), which is null for the dictionary types used here, when no class in the chain
        /// declares the field; a field of a different type throws on the cast.
        /// </summary>
        private static T getprivatefield<T>(object obj, string fieldname)
        {
            FieldInfo anyfieldd = theweaponmod.getanyfieldd(obj.GetType(), fieldname);
            if (anyfieldd == null)
            {
                return default(T);
            }
            return (T)((object)anyfieldd.GetValue(obj));
        }

        /// <summary>
        /// Type.GetField with these flags does not return private fields declared on base classes,
        /// so each class from t upward is asked in turn until one declares the name.
        /// </summary>
        private static FieldInfo getanyfieldd(Type t, string fieldname)
        {
            while (t != null)
            {
                FieldInfo field = t.GetField(fieldname, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    return field;
                }
                t = t.BaseType;
            }
            return null;
        }
    }
}
