/*
 * Builds extra weapons and drop-free bullets for the game by cloning existing content and
 * registering the clones in the game's content database. A coroutine waits for the database, then
 * reads config values into static fields on the gravity-gun classes. It loads an OBJ/MTL model and
 * WAV clips from embedded resources or files beside the plugin. It then walks two definition
 * lists, cloning a source weapon or projectile for each entry and adjusting the copy. Clones are
 * parked under one inactive, persistent holder object and stored by reflection in private
 * dictionaries, keyed by fresh DatabaseIDs.
 */
using BepInEx;
using Landfall.TABS;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Rendering;
namespace TraversalWeapons
{
    /// <summary>
    /// Both dependencies are soft: BepInEx loads this plugin after them when they are installed,
    /// but does not require them.
    /// </summary>
    [BepInPlugin("lanretro.turtlegear", "Turtle's Gear", "1.1.2")]
    [BepInDependency("lanretro.traversaljump", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("me.fern.toyBox", BepInDependency.DependencyFlags.SoftDependency)]
    public class TurtleGearPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Setup runs as a coroutine because the content database may not exist yet when Awake is
        /// called.
        /// </summary>
        void Awake()
        {
            StartCoroutine(addwhenready());
        }
        /// <summary>
        /// The order matters: config values must be read before the definition lists are processed,
        /// and the model must load before any weapon asks for it.
        /// </summary>
        IEnumerator addwhenready()
        {
            while (DM.ContentDatabase.Instance() == null) yield return null;
            gravpuntguy.unitlaunch = Config.Bind<float>("Grav Gun", "unitlaunch", 60f, "how strong units get launched by grav gun").Value;
            gravpuntguy.toyboxlaunch = Config.Bind<float>("Grav Gun", "toyboxlaunch", 70f, "how strong Toybox props get launched by grav gun").Value;
            wepdefzlist[1].howfarcanshoot = Config.Bind<float>("Grav Gun", "gravgundist", 25f, "how close the gravity gun has to be to punt units and props (range)").Value;
            gravpuntprop.toyboxgrabdist = Config.Bind<float>("Grav Gun", "toyboxgrabdist", 15f, "how close a Toybox prop has to be to the wielder to get grabbed").Value;
            GravityGun.howmanyitcanbehold = Config.Bind<int>("Grav Gun", "howmanycanhold", 5, "how many projectiles, units, and Toybox props the gravity gun can hold at once").Value;
            gravcatchproj.catchon = Config.Bind<bool>("Grav Gun", "catchproj", true, "units holding the gravity gun will use it to throw incoming projectiles back where they came from").Value;
            gravcatchproj.catchrang = Config.Bind<float>("Grav Gun", "theprojcatchdist", 30f, "how close the projectile must be to get caught").Value;
            // Children of an inactive object are inactive in the hierarchy, so clones parented
            // here do not run their behaviours until the game instantiates copies of them.
            thehidnpool = new GameObject("daturtweaponpoe");
            thehidnpool.SetActive(false);
            // DontDestroyOnLoad keeps the clones alive across scene loads. DontSave keeps the
            // holder out of saved scenes.
            Object.DontDestroyOnLoad(thehidnpool); thehidnpool.hideFlags = HideFlags.DontSave;
            loadgravmodel();
            gravpuntguy.thepickupsfx = lodawavfile("gravgunpickup.wav");
            gravpuntguy.thethrowsfx = lodawavfile("gravgunthrow.wav");
            gravpuntguy.theloopsfx = lodawavfile("physgunloop.wav");
            // Looks up the ToyBox type by name in every loaded assembly, so there is no
            // compile-time reference to it. It stops at the first assembly that has the type and
            // caches its public "rig" field. If no assembly has it, both static fields are left
            // null, or at whatever value the last lookup set.
            foreach (var asm in System.AppDomain.CurrentDomain.GetAssemblies()) { gravpuntprop.toybuildtyp = asm.GetType("ToyBox.ToyBuilding"); if (gravpuntprop.toybuildtyp != null) { gravpuntprop.toybuildrigfeild = gravpuntprop.toybuildtyp.GetField("rig"); break; } }
            foreach (var wepdef in wepdefzlist) addweppon(wepdef);
            foreach (var bulitdef in bulitdefzlist) addbulletz(bulitdef);
        }
        /// <summary>
        /// When the OBJ is missing or yields no mesh, gravmodelmesh stays null and swapingravmodel
        /// later leaves cloned weapons untouched. The MTL file is optional; without it every
        /// submesh gets default settings.
        /// </summary>
        void loadgravmodel()
        {
            string datext = readtext("gravgunphos.obj");
            if (datext == null) return;
            gravmodelmesh = readobj(datext); if (gravmodelmesh == null) return;
            string datexttt = readtext("gravgunphos.mtl"); if (datexttt != null) readmtl(datexttt);
        }
        /// <summary>
        /// Only a subset of MTL keys is read. Kd sets the diffuse colour, Ke the emission, Pm the
        /// metalness and Pr the roughness. Property lines that come before any "newmtl" are
        /// ignored.
        /// </summary>
        void readmtl(string indamtllae)
        {
            MaterialSettings thismtl = null;
            foreach (string line in indamtllae.Split('\n'))
            {
                // Lines with fewer than two tokens are skipped, so Pm and Pr can index toks[1]
                // safely. Kd and Ke also check for four tokens themselves.
                string[] toks = line.Trim().Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries); if (toks.Length < 2) continue;
                // A repeated material name replaces the earlier entry in gravmtldic.
                if (toks[0] == "newmtl") { thismtl = new MaterialSettings(); gravmtldic[toks[1]] = thismtl; }
                else if (thismtl != null && toks.Length >= 4 && toks[0] == "Kd") thismtl.dadiffcolo = new Color(readfloat(toks[1]), readfloat(toks[2]), readfloat(toks[3]));
                else if (thismtl != null && toks.Length >= 4 && toks[0] == "Ke") thismtl.glowcolor = new Color(readfloat(toks[1]), readfloat(toks[2]), readfloat(toks[3]));
                else if (thismtl != null && toks[0] == "Pm") thismtl.howmetal = readfloat(toks[1]);
                else if (thismtl != null && toks[0] == "Pr") thismtl.howrough = readfloat(toks[1]);
            }
        }
        /// <summary>
        /// Looks in embedded resources first, matching any resource name that ends with the file
        /// name, ignoring case. It then tries a file in the plugin DLL's folder. It returns null if
        /// neither exists.
        /// </summary>
        byte[] readbytes(string filenaem)
        {
            foreach (string resourceName in Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                if (!resourceName.EndsWith(filenaem, System.StringComparison.OrdinalIgnoreCase)) continue;
                // The first matching resource wins, even if a later resource would match more
                // exactly.
                using (Stream resStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName)) using (MemoryStream ramStream = new MemoryStream()) { resStream.CopyTo(ramStream); return ramStream.ToArray(); }
            }
            string datpath = Path.Combine(Path.GetDirectoryName(Info.Location), filenaem);
            if (File.Exists(datpath)) return File.ReadAllBytes(datpath);
            return null;
        }
        /// <summary>
        /// Decoded through StreamReader's default encoding detection; returns null when readbytes
        /// finds nothing.
        /// </summary>
        string readtext(string filenaem)
        {
            byte[] indadat = readbytes(filenaem); if (indadat == null) return null;
            using (var reedaer = new StreamReader(new MemoryStream(indadat))) return reedaer.ReadToEnd();
        }
        /// <summary>
        /// Minimal RIFF/WAVE reader that returns a mono or multichannel PCM or float clip, or null
        /// with a warning. pos starts at 12 to skip the 12-byte "RIFF", size and "WAVE" header.
        /// Chunks are then walked as 4-byte ID plus 4-byte little-endian size.
        /// </summary>
        AudioClip lodawavfile(string filenaem)
        {
            byte[] indadat = readbytes(filenaem); int channelz = 0; int samplerate = 0; int bitz = 0; bool isfloat = false; int pos = 12;
            // A null byte array skips the loop and falls through to the warning and null return.
            while (indadat != null && pos + 8 <= indadat.Length)
            {
                string echunk = System.Text.Encoding.ASCII.GetString(indadat, pos, 4); int csize = System.BitConverter.ToInt32(indadat, pos + 4);
                // Fields are read at the standard fmt offsets. Format tag 3 marks IEEE float, and
                // channels, sample rate and bits-per-sample follow. A "data" chunk that appears
                // before "fmt " is skipped, because channelz is still 0.
                if (echunk == "fmt ") { isfloat = System.BitConverter.ToInt16(indadat, pos + 8) == 3; channelz = System.BitConverter.ToInt16(indadat, pos + 10); samplerate = System.BitConverter.ToInt32(indadat, pos + 12); bitz = System.BitConverter.ToInt16(indadat, pos + 22); }
                else if (echunk == "data" && channelz > 0 && bitz >= 8 && bitz <= 32 && bitz % 8 == 0)
                {
                    // The sample count is truncated to whole frames, and a size that is negative
                    // or runs past the buffer is clamped to the bytes left. Example: 16-bit stereo
                    // with csize 1000 gives 1000/2/2 = 250 frames, so 500 floats.
                    int bytespersample = bitz / 8; float[] daaudio = new float[((csize < 0 || pos + 8 + csize > indadat.Length ? indadat.Length - pos - 8 : csize) / bytespersample / channelz) * channelz];
                    for (int i = 0; i < daaudio.Length; i++)
                    {
                        int ofset = pos + 8 + i * bytespersample;
                        // 8-bit WAV samples are unsigned and centred on 128, so 128 maps to 0 and
                        // 0 maps to -1.
                        if (bitz == 8) daaudio[i] = (indadat[ofset] - 128) / 128f;
                        else if (bitz == 16) daaudio[i] = System.BitConverter.ToInt16(indadat, ofset) / 32768f;
                        else if (bitz == 24) daaudio[i] = ((indadat[ofset] << 8) | (indadat[ofset + 1] << 16) | (indadat[ofset + 2] << 24)) / 2147483648f;
                        else daaudio[i] = isfloat ? System.BitConverter.ToSingle(indadat, ofset) : System.BitConverter.ToInt32(indadat, ofset) / 2147483648f;
                    }
                    // AudioClip.Create takes samples per channel, so the interleaved length is
                    // divided by channelz, e.g. 500 / 2 = 250.
                    AudioClip audioclip = AudioClip.Create(filenaem, daaudio.Length / channelz, channelz, samplerate, false); audioclip.SetData(daaudio, 0);
                    // DontUnloadUnusedAsset stops Resources.UnloadUnusedAssets from freeing the
                    // clip while only static fields refer to it.
                    audioclip.hideFlags = HideFlags.DontUnloadUnusedAsset;
                    return audioclip;
                }
                // A negative chunk size ends the walk instead of moving pos backwards.
                if (csize < 0) break;
                // RIFF pads odd-sized chunks to an even length, so one extra byte is skipped when
                // csize is odd.
                pos += 8 + csize + (csize & 1);
            }
            Logger.LogWarning("couldnt load " + filenaem + " :(");
            return null;
        }
        /// <summary>
        /// Invariant culture makes "0.5" parse the same on systems that use a comma decimal
        /// separator.
        /// </summary>
        static float readfloat(string thestrngg) => float.Parse(thestrngg, CultureInfo.InvariantCulture);
        /// <summary>
        /// Keeps only the vertex part of "v/vt/vn" and turns OBJ indices into 0-based ones. Example
        /// with 10 vertices read so far: "5/2/3" gives 4, and "-1" gives 10 + -1 = 9, the latest
        /// vertex.
        /// </summary>
        static int readindex(string thestrngg, int howmanyverts) { int index = int.Parse(thestrngg.Split('/')[0], CultureInfo.InvariantCulture); return index >= 0 ? index - 1 : howmanyverts + index; }
        /// <summary>
        /// Returns null when there are no vertices or no faces. As a side effect it fills
        /// gravmatnamez so that entry i names submesh i.
        /// </summary>
        Mesh readobj(string datextttt)
        {
            List<Vector3> davertexes = new List<Vector3>();List<Vector3> danorms = new List<Vector3>();List<List<int>> datriss = new List<List<int>>();gravmatnamez.Clear();
            int currndx = -1;
            foreach (string thelineee in datextttt.Split('\n'))
            {
                string[] chunkz = thelineee.Trim().Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (chunkz.Length == 0) continue;
                // X is negated to move from OBJ's right-handed axes to Unity's left-handed ones.
                // Normals are mirrored the same way.
                if (chunkz[0] == "v" && chunkz.Length >= 4)
                    davertexes.Add(new Vector3(-readfloat(chunkz[1]), readfloat(chunkz[2]), readfloat(chunkz[3])));
                else if (chunkz[0] == "vn" && chunkz.Length >= 4)
                    danorms.Add(new Vector3(-readfloat(chunkz[1]), readfloat(chunkz[2]), readfloat(chunkz[3])));
                else if (chunkz[0] == "usemtl" && chunkz.Length >= 2)
                {
                    // Faces after a repeated usemtl are appended to the existing submesh for that
                    // name, not to a new one.
                    currndx = gravmatnamez.IndexOf(chunkz[1]);
                    if (currndx < 0) { gravmatnamez.Add(chunkz[1]); datriss.Add(new List<int>()); currndx = gravmatnamez.Count - 1; }
                }
                else if (chunkz[0] == "f" && chunkz.Length >= 4)
                {
                    // Faces that come before any usemtl go into a submesh named "nomtlzzz". That
                    // name is not in gravmtldic, so it gets default material settings.
                    if (currndx < 0) { gravmatnamez.Add("nomtlzzz"); datriss.Add(new List<int>()); currndx = 0; }
                    List<int> tristoday = datriss[currndx];
                    // Fans each polygon from its first vertex. A quad "f a b c d" gives (a,c,b)
                    // and (a,d,c). The order is reversed from OBJ so faces stay front-facing after
                    // the X mirror.
                    for (int k = 2; k < chunkz.Length - 1; k++) { tristoday.Add(readindex(chunkz[1], davertexes.Count));tristoday.Add(readindex(chunkz[k + 1], davertexes.Count));tristoday.Add(readindex(chunkz[k], davertexes.Count)); }
                }
            }
            // Drops materials that got no faces, walking backwards so removals do not shift
            // indices still to be checked. The name list stays aligned with the submesh indices.
            for (int i = datriss.Count - 1; i >= 0; i--) if (datriss[i].Count == 0) { datriss.RemoveAt(i); gravmatnamez.RemoveAt(i); }
            if (davertexes.Count == 0 || datriss.Count == 0) return null;
            Mesh mesh = new Mesh();
            mesh.name = "gravgunmesh"; mesh.hideFlags = HideFlags.DontUnloadUnusedAsset;
            mesh.vertices = davertexes.ToArray(); mesh.subMeshCount = datriss.Count;
            for (int i = 0; i < datriss.Count; i++) mesh.SetTriangles(datriss[i].ToArray(), i);
            // OBJ normals are per face-corner. They are only used when their count happens to
            // equal the vertex count; otherwise Unity computes smooth normals.
            if (danorms.Count == davertexes.Count) mesh.normals = danorms.ToArray(); else mesh.RecalculateNormals();
            mesh.RecalculateBounds(); return mesh;
        }
        /// <summary>
        /// Copying the weapon's existing material keeps its shader. Standard is only the fallback
        /// when the clone had no material.
        /// </summary>
        Material makegravmat(Material basemat, MaterialSettings thismtl)
        {
            Material mat= basemat != null ? new Material(basemat) : new Material(Shader.Find("Standard")); mat.hideFlags = HideFlags.DontUnloadUnusedAsset;
            mat.mainTexture = null;
            mat.color = thismtl.dadiffcolo;
            // Emission is enabled only when the Ke colour sums to more than 0.01, and it is
            // boosted by 1.5x.
            if (thismtl.glowcolor.r + thismtl.glowcolor.g + thismtl.glowcolor.b > .01f && mat.HasProperty("_EmissionColor"))
            {
                mat.EnableKeyword("_EMISSION");
                mat.SetColor("_EmissionColor", thismtl.glowcolor * 1.5f);
            }
            // Metal settings are applied only for Pm above 0. Roughness becomes smoothness as 1 -
            // Pr, e.g. Pr 0.3 gives 0.7. Both common smoothness property names are set when
            // present.
            if (thismtl.howmetal > 0f)
            {
                if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", thismtl.howmetal);
                if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", 1f - thismtl.howrough);
                if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", 1f - thismtl.howrough);
            }
            return mat;
        }
        /// <summary>
        /// Hides every renderer, particle system and trail on the clone and adds a child that draws
        /// the OBJ mesh. The hand markers are moved so the unit holds the new model.
        /// </summary>
        void swapingravmodel(GameObject clonedgo)
        {
            if (gravmodelmesh == null) return;
            Material havmat = null;
            foreach (MeshRenderer originalmeshrender in clonedgo.GetComponentsInChildren<MeshRenderer>(true))
            {
                // The first non-null shared material found becomes the template for every
                // generated material.
                if (havmat == null && originalmeshrender.sharedMaterial != null) havmat = originalmeshrender.sharedMaterial;
                originalmeshrender.enabled = false;
            }
            foreach (SkinnedMeshRenderer skinrenderer in clonedgo.GetComponentsInChildren<SkinnedMeshRenderer>(true)) skinrenderer.enabled = false;
            foreach (ParticleSystem particles in clonedgo.GetComponentsInChildren<ParticleSystem>(true)) { particles.Stop(); particles.GetComponent<ParticleSystemRenderer>().enabled = false; }
            foreach (TrailRenderer trail in clonedgo.GetComponentsInChildren<TrailRenderer>(true)) trail.enabled = false;

            // Materials are built on the first call only and then shared by every later clone. So
            // the template material comes from whichever weapon is swapped first.
            if (whatdagravgunmadeof == null)
            {
                whatdagravgunmadeof = new Material[gravmodelmesh.subMeshCount];
                for (int i = 0; i < whatdagravgunmadeof.Length; i++)
                {
                    // A submesh whose name is missing from the MTL gets default MaterialSettings.
                    if (i >= gravmatnamez.Count || !gravmtldic.TryGetValue(gravmatnamez[i], out MaterialSettings settings)) settings = new MaterialSettings();
                    whatdagravgunmadeof[i] = makegravmat(havmat, settings);
                }
            }

            GameObject gravymodelholde = new GameObject("gravgunmodel");
            gravymodelholde.transform.SetParent(clonedgo.transform, false); gravymodelholde.transform.localPosition = Vector3.zero; gravymodelholde.transform.localRotation = Quaternion.identity; gravymodelholde.transform.localScale = Vector3.one * 2f;
            // Missing hand markers are created at the clone's origin. The left one takes the right
            // one's world rotation.
            HandRight handright = clonedgo.GetComponentInChildren<HandRight>(true); if (handright == null) { handright = new GameObject("HandRight").AddComponent<HandRight>(); handright.transform.SetParent(clonedgo.transform, false); }
            HandLeft handleft = clonedgo.GetComponentInChildren<HandLeft>(true); if (handleft == null) { handleft = new GameObject("HandLeft").AddComponent<HandLeft>(); handleft.transform.SetParent(clonedgo.transform, false); handleft.transform.rotation = handright.transform.rotation; }
            // Shifts the 2x-scaled model so its model-space grip point lands on the right hand.
            // The left hand is then moved onto the model's foregrip point, so the right hand must
            // be placed first.
            gravymodelholde.transform.position += handright.transform.position - gravymodelholde.transform.TransformPoint(new Vector3(0f, .046f, -.21f));handleft.transform.position = gravymodelholde.transform.TransformPoint(new Vector3(-.165f, .053f, -.119f));
            gravymodelholde.AddComponent<MeshFilter>().sharedMesh = gravmodelmesh;
            MeshRenderer meshrenderer = gravymodelholde.AddComponent<MeshRenderer>(); meshrenderer.sharedMaterials = whatdagravgunmadeof; meshrenderer.shadowCastingMode = ShadowCastingMode.Off;

        }
        /// <summary>
        /// Copies an existing projectile under a new name and ID (second part 2000 + locidnum) and
        /// turns off MoveTransform gravity. It is then registered with no weapon attached.
        /// </summary>
        void addbulletz(bulitdefstuf deffy)
        {
            GameObject sourcebullet = findbulletlol(deffy.whatbulletcopyd);if (sourcebullet == null) { Logger.LogWarning("couldnt find " + deffy.whatbulletcopyd + " so " + deffy.thingnaem + " iaeja8rha0y8rgvaw8 :("); return; }
            GameObject newbullet = Object.Instantiate(sourcebullet, thehidnpool.transform); newbullet.name = deffy.thingnaem;
            // A copy without a ProjectileEntity cannot be given an ID, so it is destroyed rather
            // than registered.
            ProjectileEntity projentity = newbullet.GetComponentInChildren<ProjectileEntity>(true);if (projentity == null) { Object.Destroy(newbullet); return; }
            projentity.Entity.Name = deffy.thingnaem; projentity.Entity.GUID = new DatabaseID(738201500, 2000 + deffy.locidnum);
            foreach (MoveTransform moviee in newbullet.GetComponentsInChildren<MoveTransform>(true)) moviee.gravity = 0f;
            // Indexer assignment adds the entry or overwrites one with the same ID. Both the asset
            // loader and the projectile list must hold it for the database to resolve the ID.
            getprivfeild<Dictionary<DatabaseID, Object>>(DM.ContentDatabase.Instance().AssetLoader, "m_nonStreamableAssets")[projentity.Entity.GUID] = newbullet;getprivfeild<Dictionary<DatabaseID, GameObject>>(DM.ContentDatabase.Instance().LandfallContentDatabase, "m_projectiles")[projentity.Entity.GUID] = newbullet;
            Logger.LogInfo(deffy.thingnaem + " is now a bull that doesnt fall cuz of how awesome turtle is");
        }
        /// <summary>
        /// Compares squished forms of the prefab name, display name, entity name and English
        /// localized text. An exact match returns at once; otherwise the first projectile whose
        /// name contains the query is returned.
        /// </summary>
        GameObject findbulletlol(string nametofindd)
        {
            // The first word is used only to collect up to 20 candidate names for the warning when
            // nothing matches.
            string wewantthis = squishdastring(nametofindd);string wewantthisfirstwordd = squishdastring(nametofindd.Split(' ')[0]);
            Dictionary<string, string> daltext = Localizer.GetLanguage(Localizer.Language.EN);
            GameObject fuzzymatch = null;List<string> lilnamesz = new List<string>();
            foreach (GameObject projectile in DM.ContentDatabase.Instance().LandfallContentDatabase.GetProjectiles())
            {
                if (projectile == null) continue;
                List<string> bullinfo = new List<string>(){projectile.name};
                ProjectileEntity projentity = projectile.GetComponentInChildren<ProjectileEntity>(true);
                if (projentity != null && projentity.Entity != null) { bullinfo.Add(projentity.DisplayName);bullinfo.Add(projentity.Entity.Name); if (!string.IsNullOrEmpty(projentity.Entity.Name) && daltext.TryGetValue(projentity.Entity.Name, out string entext)) bullinfo.Add(entext); }
                foreach (string target in bullinfo)
                {
                    string whattheycallit = squishdastring(target);if (whattheycallit.Length == 0) continue;
                    if (whattheycallit == wewantthis) return projectile;
                    if (fuzzymatch == null && whattheycallit.Contains(wewantthis)) fuzzymatch = projectile;
                    if (lilnamesz.Count < 20 && whattheycallit.Contains(wewantthisfirstwordd)) lilnamesz.Add(target);
                }
            }
            if (fuzzymatch != null) return fuzzymatch;Logger.LogWarning("proj  names with " + wewantthisfirstwordd + "  in them: " + string.Join(" ee ", lilnamesz.ToArray()));
            return null;
        }
        /// <summary>
        /// Lower-cases the string and keeps only letters and digits, e.g. "M1911 Bullet" gives
        /// "m1911bullet". Null or empty gives "".
        /// </summary>
        static string squishdastring(string thestrngg)
        {
            if (string.IsNullOrEmpty(thestrngg)) return "";
            var squished = new StringBuilder();
            for (int i = 0; i < thestrngg.Length; i++)
            {
                char letter = thestrngg[i];if (char.IsLetterOrDigit(letter)) squished.Append(char.ToLowerInvariant(letter));
            }
            return squished.ToString();
        }
        /// <summary>
        /// Clones the source weapon into the hidden holder and applies the definition's overrides.
        /// When the weapon is a RangeWeapon with a projectile, that projectile is cloned too, so
        /// the source weapon's projectile is left unchanged.
        /// </summary>
        void addweppon(wepdefstuf deffy)
        {
            GameObject sourcewep = findwepon(deffy.whatwepcloneme, deffy.fuzzimatchok);if (sourcewep == null) { Logger.LogWarning("couldnt find " + deffy.whatwepcloneme + " so " + deffy.thingnaem + " non ooooooooo :("); return; }
            GameObject newbaby= Object.Instantiate(sourcewep, thehidnpool.transform); newbaby.name = deffy.thingnaem;
            // The model swap runs before the WeaponItem lookup, so the added hand markers are part
            // of the clone when it is registered.
            if (deffy.UsesGravity) swapingravmodel(newbaby);
            WeaponItem wepitem = newbaby.GetComponentInChildren<WeaponItem>(true);Weapon dawep = newbaby.GetComponentInChildren<Weapon>(true);
            if (wepitem == null || dawep == null) { Object.Destroy(newbaby); Logger.LogWarning(deffy.whatwepcloneme + " has no weapitem or weap on it so " + deffy.thingnaem + " is not happeningggg :("); return; }
            wepitem.tags = new List<CharacterItem.Tag> { new CharacterItem.Tag { tagType = CharacterItem.TagType.Item, value = "Turtle's Gear & Stuff" } };
            // Weapon IDs use the definition's locidnum as the second part. Projectile IDs add 1000
            // and standalone bullets add 2000, which keeps them apart while locidnum stays below
            // 1000.
            wepitem.Entity.Name = deffy.thingnaem; wepitem.Entity.GUID = new DatabaseID(738201500, deffy.locidnum);
            // NaN in a definition field means "keep the source weapon's value".
            if (!float.IsNaN(deffy.waitbetwnshots)) dawep.internalCooldown = deffy.waitbetwnshots;
            if (!float.IsNaN(deffy.howfarcanshoot)) dawep.maxRange = deffy.howfarcanshoot;
            RangeWeapon rangeWeaponnnnn = dawep as RangeWeapon;
            if (rangeWeaponnnnn != null)
            {
                // A negative count leaves the source's numberOfObjects unchanged.
                if (deffy.howmanyprojs >= 0) rangeWeaponnnnn.numberOfObjects = deffy.howmanyprojs;
                if (rangeWeaponnnnn.ObjectToSpawn != null)
                {
                    GameObject projectlllll = Object.Instantiate(rangeWeaponnnnn.ObjectToSpawn, thehidnpool.transform); projectlllll.name = deffy.thingnaem + " Shoot";
                    ProjectileEntity projentity = projectlllll.GetComponentInChildren<ProjectileEntity>(true);if (projentity != null) { projentity.Entity.Name = deffy.thingnaem + " Shoot"; projentity.Entity.GenerateNewID(); }
                    foreach (ProjectileHit hhhitz in projectlllll.GetComponentsInChildren<ProjectileHit>(true))
                    {
                        if (!float.IsNaN(deffy.howhardowie)) hhhitz.damage = deffy.howhardowie;
                        if (!float.IsNaN(deffy.howfarlaunchem)) hhhitz.force = deffy.howfarlaunchem;
                        // Friendly-hit mode forces hits on teammates and turns off teammate
                        // ignoring.
                        if (deffy.DamagesFriendlies) { hhhitz.alwaysHitTeamMates = true; hhhitz.ignoreTeamMates = false; }
                        // Clearing spawns and events leaves a projectile that only travels and
                        // collides, so the custom effect added below is its only impact behaviour.
                        if (deffy.NoHit) { hhhitz.objectsToSpawn = new ObjectToSpawn[0]; hhhitz.hitEvents = new HitEvents[0]; hhhitz.onUnitsEvent = new HitEvents[0]; }
                    }
                    foreach (CollisionWeapon colwep in projectlllll.GetComponentsInChildren<CollisionWeapon>(true)) { if (!float.IsNaN(deffy.howhardowie)) colwep.damage = deffy.howhardowie; if (!float.IsNaN(deffy.howfarlaunchem)) colwep.onImpactForce = deffy.howfarlaunchem; }
                    if (deffy.NoHit)
                    {
                        foreach (ProjectileHitEffect hitfx in projectlllll.GetComponentsInChildren<ProjectileHitEffect>(true))
                        {
                            // Sound and bounce effects are kept so the projectile still makes
                            // noise and bounces.
                            if (hitfx is ProjectileSound || hitfx is ProjectileBounce) continue;
                            // DestroyImmediate removes the component now, not at end of frame, so
                            // it is already gone when the prefab is registered.
                            Object.DestroyImmediate(hitfx);
                        }
                        foreach (CollisionWeaponEffect colfx in projectlllll.GetComponentsInChildren<CollisionWeaponEffect>(true)) Object.DestroyImmediate(colfx);
                    }
                    // Added after the cleanup above, so that cleanup cannot remove it. Only the
                    // first ProjectileHit's object receives it.
                    if (deffy.hitfxcompoo != null)
                    {
                        ProjectileHit firsthit = projectlllll.GetComponentInChildren<ProjectileHit>(true);
                        if (firsthit != null) firsthit.gameObject.AddComponent(deffy.hitfxcompoo);
                    }
                    // Scales launch impulse, e.g. howfastpewpew 2 doubles it.
                    foreach (MoveTransform movetransform in projectlllll.GetComponentsInChildren<MoveTransform>(true)) movetransform.selfImpulse *= deffy.howfastpewpew;
                    if (deffy.NoDropArc) makestraightplz(projectlllll);
                    tintmuzzlefx(projectlllll, deffy);
                    rangeWeaponnnnn.ObjectToSpawn = projectlllll;
                    // Only weapons without an extra component get a fixed projectile ID and
                    // registration. Others keep the ID from GenerateNewID and their projectile is
                    // reached only through ObjectToSpawn.
                    if (deffy.extracompoo == null && projentity != null) { projentity.Entity.GUID = new DatabaseID(738201500, 1000 + deffy.locidnum);getprivfeild<Dictionary<DatabaseID, Object>>(DM.ContentDatabase.Instance().AssetLoader, "m_nonStreamableAssets")[projentity.Entity.GUID] = projectlllll;getprivfeild<Dictionary<DatabaseID, GameObject>>(DM.ContentDatabase.Instance().LandfallContentDatabase, "m_projectiles")[projentity.Entity.GUID] = projectlllll; }
                }
            }
            tintmuzzlefx(newbaby, deffy); if (deffy.nolaydownbs) removelaydown(newbaby, deffy);if (deffy.extracompoo != null) newbaby.AddComponent(deffy.extracompoo);
            // The weapon is registered last, after every change above, under its ID in both the
            // asset loader and the weapon dictionary.
            getprivfeild<Dictionary<DatabaseID, Object>>(DM.ContentDatabase.Instance().AssetLoader, "m_nonStreamableAssets")[wepitem.Entity.GUID] = newbaby;getprivfeild<Dictionary<DatabaseID, GameObject>>(DM.ContentDatabase.Instance().LandfallContentDatabase, "m_weapons")[wepitem.Entity.GUID] = newbaby;
            Logger.LogInfo(deffy.thingnaem + " is now a weapon cuz of turtle's weapons mod yayyyyyyy");
        }
        /// <summary>
        /// Recolours and resizes every particle system and trail on the object. Called for both the
        /// weapon and its projectile. Size is always multiplied, while colour changes only when a
        /// flash colour is set.
        /// </summary>
        void tintmuzzlefx(GameObject thethingy, wepdefstuf deffy)
        {
            foreach (ParticleSystem particles in thethingy.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule mainmoddd = particles.main;
                if (deffy.muzcolrflash.HasValue) mainmoddd.startColor = deffy.muzcolrflash.Value;
                mainmoddd.startSizeMultiplier *= deffy.howbigparticls;
            }
            if (deffy.muzcolrflash.HasValue)
            {
                Color flashcolor = deffy.muzcolrflash.Value;
                foreach (TrailRenderer trail in thethingy.GetComponentsInChildren<TrailRenderer>(true)) {
                    trail.startColor = flashcolor;
                    // The trail fades to fully transparent in the same colour.
                    trail.endColor = new Color(flashcolor.r, flashcolor.g, flashcolor.b, 0f);
                }
            }
        }
        /// <summary>
        /// Zeroes every source of downward pull or upward lift, so the projectile flies straight
        /// along its launch direction.
        /// </summary>
        void makestraightplz(GameObject theprojectl)
        {
            foreach (MoveTransform movetransform in theprojectl.GetComponentsInChildren<MoveTransform>(true)) movetransform.gravity = 0f;
            foreach (MoveTransformMissile missile in theprojectl.GetComponentsInChildren<MoveTransformMissile>(true)) missile.upForce = 0f;
            foreach (Compensation compensation in theprojectl.GetComponentsInChildren<Compensation>(true)) compensation.upwardsRangeCompensation = 0f;
            foreach (Rigidbody rig in theprojectl.GetComponentsInChildren<Rigidbody>(true)) rig.useGravity = false;
        }
        /// <summary>
        /// First logs every component and persistent RangeWeapon event listener on the clone. It
        /// then deletes the animation components that played on the wielder, and logs what each one
        /// held.
        /// </summary>
        void removelaydown(GameObject clonedgo, wepdefstuf deffy)
        {
            foreach (Component damyncompoo in clonedgo.GetComponentsInChildren<Component>(true))
            {
                if (damyncompoo == null) continue;
                Logger.LogInfo(deffy.thingnaem + " has aaaaa " + damyncompoo.GetType().Name + " onnnnn " + damyncompoo.gameObject.name);
            }

            RangeWeapon firewepon = clonedgo.GetComponentInChildren<RangeWeapon>(true);
            if (firewepon != null)
            {
                dumpevntt(deffy.thingnaem, "getAttackCallEvent", firewepon.getAttackCallEvent);
                dumpevntt(deffy.thingnaem, "shootEvent", firewepon.shootEvent);
                dumpevntt(deffy.thingnaem, "shootEndEvent", firewepon.shootEndEvent);
                dumpevntt(deffy.thingnaem, "lastShotEvent", firewepon.lastShotEvent);
            }

            foreach (WeaponAnimation weapanim in clonedgo.GetComponentsInChildren<WeaponAnimation>(true))
            {
                Logger.LogInfo(deffy.thingnaem + " lost a wapanim that played this one :O  \"" + weapanim.animationName + "\"");
                Object.DestroyImmediate(weapanim);
            }
            foreach (WeaponForceAnimation forceanim in clonedgo.GetComponentsInChildren<WeaponForceAnimation>(true))
            {
                Logger.LogInfo(deffy.thingnaem + " lost a weaponforce anim with " + forceanim.animations.Length.ToString() + " force anims :(((((((((("); Object.DestroyImmediate(forceanim);
            }
        }
        void dumpevntt(string wepnaemm, string evntnaem, UnityEvent theunityevnt)
        {
            // Only listeners assigned in the inspector are listed; ones added from code at runtime
            // are not persistent and are not counted.
            for (int index = 0; index < theunityevnt.GetPersistentEventCount(); index++)
            {
                Object evttarget = theunityevnt.GetPersistentTarget(index);
                Logger.LogInfo(wepnaemm + " " + evntnaem + " caldada " + (evttarget != null ? evttarget.GetType().Name : "null") + "." + theunityevnt.GetPersistentMethodName(index));
            }
        }
        /// <summary>
        /// Matches the English localized name, or the raw entity or object name when there is no
        /// translation, ignoring case. Substring matches are returned only when isfuzzy is set;
        /// otherwise they are just logged.
        /// </summary>
        GameObject findwepon(string nametofindd, bool isfuzzy = false)
        {
            Dictionary<string, string> daltext = Localizer.GetLanguage(Localizer.Language.EN);
            string wewantthis = squishdastring(nametofindd); GameObject fuzzymatch = null;
            List<string> lilnamesz = new List<string>();
            foreach (GameObject weapon in DM.ContentDatabase.Instance().LandfallContentDatabase.GetWeapons())
            {
                if (weapon == null) continue;
                WeaponItem wepitem = weapon.GetComponentInChildren<WeaponItem>(true);string wepname = wepitem != null ? wepitem.Entity.Name : weapon.name;
                if (!daltext.TryGetValue(wepname, out string entext)) entext = wepname;
                if (entext.ToLowerInvariant() == nametofindd.ToLowerInvariant()) return weapon;
                string squished = squishdastring(entext);if (squished.Length == 0) continue;
                if (fuzzymatch == null && squished.Contains(wewantthis)) fuzzymatch = weapon;
                // Uses the whole squished query, unlike findbulletlol, which collects names by
                // first word.
                if (lilnamesz.Count < 20 && squished.Contains(wewantthis)) lilnamesz.Add(entext);
            }
            if (isfuzzy && fuzzymatch != null) return fuzzymatch;
            Logger.LogWarning("weapon names with " + wewantthis + " in them: " + string.Join(" eeeeee ", lilnamesz.ToArray()));
            return null;
        }
        /// <summary>
        /// Returns default(T) when no type in the hierarchy declares the field. The value is cast
        /// without checking its type.
        /// </summary>
        static T getprivfeild<T>(object thingtoread, string feildnaem) { FieldInfo feild = getanyfeild(thingtoread.GetType(), feildnaem);if (feild == null) return default; return (T)feild.GetValue(thingtoread); }
        /// <summary>
        /// Walks up the base types because GetField with NonPublic does not return private fields
        /// declared on a base class.
        /// </summary>
        static FieldInfo getanyfeild(System.Type type, string feildnaem) { for (; type != null; type = type.BaseType) { FieldInfo feild = type.GetField(feildnaem, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);if (feild != null) return feild; } return null; }
        /// <summary>
        /// Model state shared between readobj, readmtl and swapingravmodel. Submesh i of
        /// gravmodelmesh uses the material named by gravmatnamez[i]. whatdagravgunmadeof is built
        /// once and reused.
        /// </summary>
        List<string> gravmatnamez = new List<string>();Dictionary<string, MaterialSettings> gravmtldic = new Dictionary<string, MaterialSettings>();Mesh gravmodelmesh;Material[] whatdagravgunmadeof;
        GameObject thehidnpool;
        /// <summary>
        /// Weapon definitions, processed in order. Each locidnum must be unique, because it becomes
        /// part of the weapon's and projectile's DatabaseID.
        /// </summary>
        List<wepdefstuf> wepdefzlist = new List<wepdefstuf>
        {
            new wepdefstuf{
                // This entry and the next rely on an added component for their behaviour, so their
                // projectiles are not registered.
                thingnaem = "Unit Shooter", locidnum = 1, whatwepcloneme = "Neon Tesla Torrent",
               waitbetwnshots = 1.5f, howfarcanshoot = 30f, howmanyprojs = 0,
               extracompoo = typeof(deddudecannon)
            },
            new wepdefstuf{
               thingnaem = "Gravity Gun", locidnum = 2, whatwepcloneme = "Neon Plasma Pulses",
              waitbetwnshots = 2f, howfarcanshoot = 25f, howmanyprojs = 0,
              extracompoo = typeof(GravityGun), UsesGravity = true
            },
            new wepdefstuf{
               thingnaem = "Color Flipper", locidnum = 3, whatwepcloneme = "Neon Annihilation Apex 01",
              waitbetwnshots = 1.5f, howfarcanshoot = 25f, howhardowie = 0f, howfarlaunchem = 0f, howfastpewpew =2f, muzcolrflash = new Color(.5f, 0f, 1f), howbigparticls = 2f, NoHit = true, DamagesFriendlies = true, hitfxcompoo = typeof(TeamFlipHitEffect)
            },
            new wepdefstuf{
               thingnaem = "Swap Gun", locidnum = 4, whatwepcloneme = "Neon Break Blaster",
              waitbetwnshots = 2f, howfarcanshoot = 30f, howhardowie = 0f, howfarlaunchem = 0f, howfastpewpew =2f, muzcolrflash = new Color(0f, 1f, 1f), howbigparticls = 2f, NoHit = true, hitfxcompoo = typeof(swaplocshitfx)
            },
            new wepdefstuf{
               thingnaem = "Fireball (straight)", locidnum = 5, whatwepcloneme = "Fireball", fuzzimatchok = true, NoDropArc = true
            },
            new wepdefstuf{
               thingnaem = "MG42 (no laydown)", locidnum = 6, whatwepcloneme = "MG42", nolaydownbs = true
            },
            new wepdefstuf{
               thingnaem = "M2 (no laydown)", locidnum = 7, whatwepcloneme = "M2", nolaydownbs = true
            }
        };
        /// <summary>
        /// Bullet copies whose only change is zero MoveTransform gravity. Their locidnum values
        /// must also be unique, since they become 2000 + locidnum.
        /// </summary>
        List<bulitdefstuf> bulitdefzlist = new List<bulitdefstuf>
        {
            new bulitdefstuf{
               // whatbulletcopyd is matched loosely by findbulletlol, so spacing and case do not
               // need to match the game's name.
               thingnaem = "M1911 Bullet (no drop) (TG&S)", locidnum = 1, whatbulletcopyd = "M1911 Bullet"
            },
            new bulitdefstuf{
               thingnaem = "PPSh Bullet (no drop) (TG&S)", locidnum = 2, whatbulletcopyd = "PPSh Bullet"
            },
            new bulitdefstuf{
               thingnaem = "M16 Bullet (no drop) (TG&S)", locidnum = 3, whatbulletcopyd = "M16 Bullet"
            },
            new bulitdefstuf{
               thingnaem = "M2 Bullet (no drop) (TG&S)", locidnum = 4, whatbulletcopyd = "M2 Bullet"
            }
        };
    }
}
