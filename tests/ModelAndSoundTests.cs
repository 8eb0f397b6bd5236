// The gravity gun's model and sounds, and the rules of the OBJ, MTL and WAV readers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Landfall.TABS;
using TraversalWeapons;
using UnityEngine;
using Xunit;

public class ModelAndSoundTests : Run
{
    [Fact]
    public void TheGravityGunShowsItsOwnModel()
    {
        Load();
        GameObject gun = Weapon("Gravity Gun");
        // The game's visible parts are turned off and the muzzle particles are not playing, so
        // only the plug-in's model shows.
        foreach (string part in new[] { "Model", "Skin", "Trail", "MuzzleFlash" }) Assert.False(C<Renderer>(gun.transform.Find(part).gameObject).enabled);
        Assert.False(C<ParticleSystem>(gun).isPlaying);
        Transform model = gun.transform.Find("gravgunmodel");
        Mesh mesh = model.GetComponent<MeshFilter>().sharedMesh;
        // There are two submeshes, one for each of the two materials below.
        Assert.Equal((16, 2), (mesh.vertices.Length, mesh.subMeshCount));
        Assert.Equal(Vector3.one * 2f, model.localScale);
        Material[] materials = model.GetComponent<MeshRenderer>().sharedMaterials;
        // The body material has no emission, while the glow material emits with its own colour.
        Near(new Color(.35f, .35f, .38f), materials[0].color);
        Assert.False(materials[0].IsKeywordEnabled("_EMISSION"));
        Near(new Color(1f, .5f, 0f), materials[1].color);
        Assert.True(materials[1].IsKeywordEnabled("_EMISSION"));
        Near(new Color(1.5f, .675f, 0f), materials[1].GetColor("_EmissionColor"));
        Assert.Equal(.8f, materials[1].GetFloat("_Metallic"), 3);
        Assert.Equal(.7f, materials[1].GetFloat("_Glossiness"), 3);
        Assert.Null(materials[1].mainTexture);
        // The hands are placed at fixed points in the model's space, so they follow the model's 2x
        // scale.
        Near(model.TransformPoint(new Vector3(0f, .046f, -.21f)), C<HandRight>(gun).transform.position);
        Near(model.TransformPoint(new Vector3(-.165f, .053f, -.119f)), C<HandLeft>(gun).transform.position);

        // The glow light is checked only after one frame of battle, on the red unit's copy of the
        // gun.
        Unit red = Fight("Gravity Gun", distance: 40f)[0];
        PlayerLoop.Frame();
        Light glow = C<GravityGun>(red.gameObject).transform.Find("gravgunmodel").Find("gravgunfrontglow").GetComponent<Light>();
        Assert.Equal((LightType.Point, new Color(1f, .5f, 0f)), (glow.type, glow.color));
    }

    [Fact]
    public void TheThreeSoundsLoadAndPlayOnGrabThrowAndCatch()
    {
        Load();
        Assert.DoesNotContain("couldnt load", Log);
        Assert.Equal(("gravgunpickup.wav", "gravgunthrow.wav", "physgunloop.wav"), (gravpuntguy.thepickupsfx.name, gravpuntguy.thethrowsfx.name, gravpuntguy.theloopsfx.name));
        // 2205 samples at 22050 Hz is a 0.1 second mono loop.
        Assert.Equal((22050, 1, 2205), (gravpuntguy.theloopsfx.frequency, gravpuntguy.theloopsfx.channels, gravpuntguy.theloopsfx.samples));

        // Index 1 is the unit that gets grabbed, placed 10 units away.
        Unit victim = Fight("Gravity Gun", distance: 10f)[1];
        Assert.True(Until(() => Log.Contains("sound: gravgunpickup.wav plays at (10.00, 0.50, 0.00)")));
        // The loop plays from a child of the grabbed unit's main rig while the unit is held, and
        // it stops when the unit is thrown.
        AudioSource loop = victim.data.mainRig.transform.Find("gravgunorangeglow").GetComponent<AudioSource>();
        Assert.Equal((gravpuntguy.theloopsfx, true, true), (loop.clip, loop.loop, loop.isPlaying));
        Assert.True(Until(() => Log.Contains("sound: gravgunthrow.wav")));
        Assert.False(loop.isPlaying);

        Load();
        // Against a blue MG42 at 28, inside the default catch distance of 30, the throw sound must
        // come within one second of frames.
        Fight("Gravity Gun", "MG42", 28f);
        Assert.True(Until(() => Log.Contains("sound: gravgunthrow.wav"), 1f));
        Assert.Contains("sound: gravgunpickup.wav plays at", Log);
    }

    [Fact]
    public void ReadsObjFacesAsTheCommentsSay()
    {
        Load();
        Mesh Parse(string obj) => (Mesh)Call("readobj", obj);
        // The list is fetched once, so the checks at 290 and 296 show that each parse refills this
        // same list.
        var names = (List<string>)Field("gravmatnamez");
        // A quad fans into two triangles with the winding reversed, X is mirrored, and faces before
        // any usemtl go into a default submesh.
        Mesh quad = Parse("v 1 0 0\nv 2 0 0\nv 2 1 0\nv 1 1 0\nf 1/1/1 2/2/2 3 4\n");
        // Faces 1 2 3 4 become the triangles (0,1,2) and (0,2,3), written reversed as 0,2,1 and
        // 0,3,2.
        Assert.Equal(new[] { 0, 2, 1, 0, 3, 2 }, quad.GetTriangles(0));
        // The first vertex, (1,0,0), is mirrored to (-1,0,0).
        Assert.Equal(new Vector3(-1f, 0f, 0f), quad.vertices[0]);
        Assert.Equal(new[] { "nomtlzzz" }, names);
        // Negative indices count back; an empty submesh goes with its name; one normal for three
        // vertices is recalculated, one per vertex is kept (mirrored).
        Mesh negative = Parse("v 0 0 0\nv 1 0 0\nv 0 1 0\nvn 1 0 0\nusemtl unused\nusemtl used\nf -3 -2 -1\n");
        Assert.Equal(1, negative.subMeshCount);
        Assert.Equal(new[] { 0, 2, 1 }, negative.GetTriangles(0));
        Assert.Equal(new[] { "used" }, names);
        Near(new Vector3(0f, 0f, 1f), negative.normals[0]);
        Mesh kept = Parse("v 0 0 0\nv 1 0 0\nv 0 1 0\nvn 1 0 0\nvn 1 0 0\nvn 1 0 0\nf 1 2 3\n");
        Near(new Vector3(-1f, 0f, 0f), kept.normals[2]);
        // Vertices without any face give null.
        Assert.Null(Parse("v 0 0 0\nusemtl a\n"));
    }

    [Fact]
    public void ReadsMtlFromTheFirstNewmtlAndARepeatedNameReplaces()
    {
        Load();
        // The Kd before any newmtl is ignored. The second "newmtl extra" starts over, so its
        // colour is .4 .5 .6, and the Pm from the first one is lost.
        Call("readmtl", "Kd 0 0 0\nnewmtl extra\nKd .1 .2 .3\nPm .9\nnewmtl extra\nKd .4 .5 .6\n");
        var materials = (Dictionary<string, MaterialSettings>)Field("gravmtldic");
        // body and glow are already there from the model loaded by Load; extra is added after
        // them.
        Assert.Equal(new[] { "body", "glow", "extra" }, materials.Keys);
        Near(new Color(1f, .5f, 0f), materials["glow"].dadiffcolo);
        Near(new Color(.4f, .5f, .6f), materials["extra"].dadiffcolo);
        // With the Pm gone, extra falls back to metal 0 and roughness 1.
        Assert.Equal((0f, 1f), (materials["extra"].howmetal, materials["extra"].howrough));
    }

    /// <summary>
    /// Builds a small WAV file: a RIFF header, a padded LIST chunk, an optional 16-byte fmt chunk
    /// at 8000 Hz, and a data chunk whose stated size may be larger than the bytes that follow.
    /// </summary>
    static byte[] Wav(short format, short channels, short bits, byte[] data, int? dataSize = null, bool withFmt = true)
    {
        var s = new MemoryStream();
        var w = new BinaryWriter(s);
        w.Write(Encoding.ASCII.GetBytes("RIFF"));
        w.Write(0);
        w.Write(Encoding.ASCII.GetBytes("WAVE"));
        // An odd-sized chunk first, padded to even.
        w.Write(Encoding.ASCII.GetBytes("LIST"));
        w.Write(3);
        w.Write(new byte[] { 1, 2, 3, 0 });
        if (withFmt)
        {
            w.Write(Encoding.ASCII.GetBytes("fmt "));
            w.Write(16);
            // The byte rate and block align follow from channels and bits, so 16-bit stereo has a
            // block align of 4.
            w.Write(format); w.Write(channels); w.Write(8000); w.Write(8000 * channels * bits / 8); w.Write((short)(channels * bits / 8)); w.Write(bits);
        }
        w.Write(Encoding.ASCII.GetBytes("data"));
        w.Write(dataSize ?? data.Length);
        w.Write(data);
        return s.ToArray();
    }

    [Fact]
    public void ReadsWavDepthsAndRoundsAShortDataChunkDownToWholeFrames()
    {
        Load();
        string dir = Path.GetDirectoryName(plugin.Info.Location);
        // lodawavfile takes a bare file name, so each file is written next to the plug-in's
        // assembly and deleted afterwards, even when the call throws.
        float[] Samples(string name, byte[] file)
        {
            File.WriteAllBytes(Path.Combine(dir, name), file);
            try
            {
                var clip = (AudioClip)Call("lodawavfile", name);
                if (clip == null) return null;
                var samples = new float[clip.samples * clip.channels];
                clip.GetData(samples, 0);
                return samples;
            }
            finally { File.Delete(Path.Combine(dir, name)); }
        }
        // 8-bit samples are unsigned: 0, 128 and 255 give -1, 0 and 127/128.
        Assert.Equal(new[] { -1f, 0f, 127f / 128f }, Samples("t8.wav", Wav(1, 1, 8, new byte[] { 0, 128, 255 })));
        // 16-bit little-endian: 0x8000 is -32768, which gives -1, and 0x4000 is 16384, which gives
        // 0.5.
        Assert.Equal(new[] { -1f, 0.5f }, Samples("t16.wav", Wav(1, 1, 16, new byte[] { 0, 0x80, 0, 0x40 })));
        // 24-bit: 0x800000 gives -1 and 0x400000 gives 0.5.
        Assert.Equal(new[] { -1f, 0.5f }, Samples("t24.wav", Wav(1, 1, 24, new byte[] { 0, 0, 0x80, 0, 0, 0x40 })));
        // 32-bit: 0x80000000 gives -1 and 0x20000000 gives 0.25.
        Assert.Equal(new[] { -1f, 0.25f }, Samples("t32.wav", Wav(1, 1, 32, new byte[] { 0, 0, 0, 0x80, 0, 0, 0, 0x20 })));
        // Format 3 is IEEE float, and its value passes through unchanged.
        Assert.Equal(new[] { 0.75f }, Samples("tf.wav", Wav(3, 1, 32, BitConverter.GetBytes(0.75f))));
        // 16-bit stereo with 1003 bytes left, though the chunk claims more: 250 frames.
        Assert.Equal(500, Samples("tshort.wav", Wav(1, 2, 16, new byte[1003], 5000)).Length);
        // A file with no fmt chunk, and one with a 12-bit depth, both give null and log a warning.
        Assert.Null(Samples("tnofmt.wav", Wav(1, 1, 16, new byte[4], null, false)));
        Assert.Null(Samples("t12.wav", Wav(1, 1, 12, new byte[4])));
        Assert.Contains("[Warning:Turtle's Gear] couldnt load tnofmt.wav :(", Log);
        Assert.Contains("[Warning:Turtle's Gear] couldnt load t12.wav :(", Log);
    }
}
