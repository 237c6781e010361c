// Tests of the mod's jobs, joined as the example joins them: the game stand-in's database, dbLoad on the shipped bundle, OnLoad, then Start.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using V8 = DIESEL_V8ENGINE.DIESEL_V8ENGINE;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ModTests
{
    static V8 Game(int seed, bool load)
    {
        itemdatabase.d = itemdatabase.Build();
        mainscript.M = new mainscript { seed = seed, load = load };
        // Clearing the cached model makes the next dbLoad read the bundle again. The first test's
        // second dbLoad relies on the opposite, getting the same model back while it is still set.
        V8.engine = null;
        return new V8();
    }

    /// <summary>
    /// Spawns a bus as the game does, by cloning the database prefab. Any V8engine that dbLoad has
    /// already put on the prefab comes along with the copy. Adding the bus to Cars is what lets
    /// OnLoad and the Start loops find it.
    /// </summary>
    static carscript Bus(int id, int idInSave)
    {
        carscript car = UnityEngine.Object.Instantiate(itemdatabase.d.gbus01full, null, false).GetComponent<carscript>();
        car.GetComponent<tosaveitemscript>().id = id;
        car.Engine.GetComponent<tosaveitemscript>().idInSave = idInSave;
        mainscript.M.Cars.Add(car);
        return car;
    }

    /// <summary>
    /// Spawns a bus a save id after dbLoad, as the game does, and calls Start on its V8engine.
    /// </summary>
    static V8.V8engine[] Started(int seed, int firstIdInSave, int count)
    {
        Game(seed, false).dbLoad();
        // Opened caps would then stand apart from closed ones.
        V8.engine.transform.Find("CappyTopOpen").localPosition = V8.engine.transform.Find("CappyBottomOpen").localPosition = new Vector3(0f, 0.1f, 0f);
        // Every bus gets id 25, and the idInSave values run from firstIdInSave to firstIdInSave +
        // count - 1. Start runs only once all of them exist.
        V8.V8engine[] engines = Enumerable.Range(firstIdInSave, count).Select(i => Bus(25, i).GetComponentInChildren<V8.V8engine>()).ToArray();
        foreach (V8.V8engine v8 in engines)
        {
            v8.Start();
        }
        return engines;
    }

    [Fact]
    public void DbLoadTakesTheModelOnceAndPutsV8engineOnTheBusPrefabs()
    {
        V8 mod = Game(1, false);
        mod.dbLoad();
        GameObject model = V8.engine;
        Assert.Equal("V8Engine", model.name);
        foreach (GameObject prefab in new[] { itemdatabase.d.gbus01engine, itemdatabase.d.gbus01full, itemdatabase.d.gbus03full })
        {
            Assert.NotNull(prefab.GetComponentInChildren<enginescript>().GetComponent<V8.V8engine>());
        }
        // A bus spawned after dbLoad carries the V8engine because Instantiate copies the prefab's
        // components.
        Assert.NotNull(Bus(25, 1).Engine.GetComponent<V8.V8engine>());

        // A second dbLoad must be a no-op: it keeps the same model and adds no second V8engine to
        // the prefab.
        mod.dbLoad();
        Assert.Same(model, V8.engine);
        Assert.Single(itemdatabase.d.gbus01full.GetComponentsInChildren<V8.V8engine>());
    }

    [Fact]
    public void OnLoadGivesTheEnginesOfANewGamesId25CarsOneV8engine()
    {
        foreach (bool load in new[] { false, true })
        {
            V8 mod = Game(1, load);
            // All four buses are spawned before dbLoad, so their engines lack the prefab's
            // V8engine. Any V8engine found afterwards came from OnLoad or from the manual
            // AddComponent.
            carscript bus = Bus(25, 1), other = Bus(7, 2), noEngine = Bus(25, 3), marked = Bus(25, 4);
            noEngine.Engine = null;
            marked.Engine.gameObject.AddComponent<V8.V8engine>();
            mod.dbLoad();
            mod.OnLoad();
            // A new game gets exactly one V8engine on the id-25 bus, while a loaded game gets
            // none. The car with id 7 gets nothing. The car with a null Engine is skipped without
            // an exception. The already-marked car still has one, not two.
            Assert.Equal(load ? 0 : 1, bus.Engine.GetComponentsInChildren<V8.V8engine>().Length);
            Assert.Empty(other.GetComponentsInChildren<V8.V8engine>());
            Assert.Empty(noEngine.GetComponentsInChildren<V8.V8engine>());
            Assert.Single(marked.GetComponentsInChildren<V8.V8engine>());
        }
    }

    [Fact]
    public void StartConvertsAboutHalfTheEnginesTheSameWayForTheSameIdAndSeed()
    {
        // idInSave - seed * 7 is the same for both runs.
        V8.V8engine[] engines = Started(3, 15, 12);
        // For the first bus, 15 - 3 * 7 = -6 and 1 - 1 * 7 = -6, and each later bus adds 1 in both
        // runs. Stock engines count as 0 so the two arrays line up.
        float[] again = Started(1, 1, 12).Select(v => v.model == null ? 0f : v.displacement).ToArray();
        Assert.Equal(again, engines.Select(v => v.model == null ? 0f : v.displacement));
        Assert.Contains(engines, v => v.model == null);
        Assert.Contains(engines, v => v.model != null);
        foreach (V8.V8engine v8 in engines)
        {
            Transform t = v8.transform;
            enginescript e = v8.GetComponent<enginescript>();
            // Stock engines keep Collider/Block and TMove/Cap1 active with a unit Collider scale.
            // Converted ones hide both and squash the collider to (0.6, 1, 0.7).
            Assert.Equal(v8.model == null, t.Find("Collider/Block").gameObject.activeSelf);
            Assert.Equal(v8.model == null ? Vector3.one : new Vector3(0.6f, 1f, 0.7f), t.Find("Collider").localScale);
            Assert.Equal(v8.model == null, t.Find("TMove/Cap1").gameObject.activeSelf);
            if (v8.model == null)
            {
                Assert.All(e.GetComponentsInChildren<MeshRenderer>(), r => Assert.True(r.enabled));
                Assert.Equal(mainscript.fluidenum.petrol, e.FuelConsumption.fluids[0].type);
                continue;
            }
            Assert.Same(e.TMove, v8.model.transform.parent);
            // Each bool is "active and rendering": only the Mount stays visible on a converted
            // engine.
            Assert.Equal(new[] { false, true, false }, new[] { "EngineMesh", "Mount", "Alternator" }.Select(n => t.Find(n).gameObject.activeSelf && t.Find(n).GetComponent<MeshRenderer>().enabled));
            Assert.Same(t, e.T.transform.parent);
            // The tank sat at local (0, 0.25, 1) under TMove, which is at (0, 0.5, 0). Moving it
            // to the engine root with its world position kept gives (0, 0.75, 1). Here the engine
            // and bus both sit at the origin, so local and world positions match.
            Assert.Equal(new Vector3(0f, 0.75f, 1f), e.T.transform.position);
            tankcapscript[] caps = e.GetComponentsInChildren<tankcapscript>();
            Assert.Equal(new[] { "CappyTop", "CappyTopOpen", "CappyTopClosed", "CappyBottom", "CappyBottomOpen", "CappyBottomClosed" }, caps.SelectMany(c => new[] { c.TCap.name, c.TOpen.name, c.TClosed.name }));
            // Helper Started moved both Open markers to (0, 0.1, 0), so a cap left at its open
            // marker would fail these checks.
            Assert.All(caps, c => Assert.Equal(c.TClosed.position, c.transform.position));
            Assert.All(caps, c => Assert.Equal(c.TClosed.position, c.TCap.position));
            Assert.Equal("VeeAyteFehn", Assert.Single(e.TRot).name);
            Assert.Equal(mainscript.fluidenum.G40DRAERLY, e.Oilfluid);
            Assert.InRange(v8.displacement, 5.9f, 14f);
        }
    }

    [Fact]
    public void SizeScalesSoundsLookFuelTorqueAndTankByDisplacement()
    {
        V8.V8engine[] converted = Started(2, 1, 40).Where(v => v.model != null).ToArray();
        Assert.Contains(converted, v => v.displacement > 7.5f);
        Assert.Contains(converted, v => v.displacement <= 7.5f);
        Material font = itemdatabase.d.btelefonfulke.GetComponentInChildren<Text>().material;
        foreach (V8.V8engine v8 in converted)
        {
            // share is the displacement's fraction of the 5.9 to 14 range, whose width is 8.1. For
            // example, d = 10 gives a share of about 0.506, fuel of about 87.1, and a label scale
            // y of about 2.001.
            float d = v8.displacement, share = (d - 5.9f) / 8.1f;
            enginescript e = v8.GetComponent<enginescript>();
            Text label = v8.model.GetComponentInChildren<Text>();
            Assert.Equal(d > 7.5f ? "SoundsBig" : "Sounds", e.SMotor.transform.parent.name);
            Assert.Equal(d.ToString("F1") + "L IC V8", label.text);
            Assert.Same(font, label.material);
            Assert.Equal(1.9f + 0.2f * share, v8.model.transform.localScale.y, 4);
            Assert.All(e.FuelConsumption.fluids, f =>
            {
                Assert.Equal(mainscript.fluidenum.diesellic, f.type);
                Assert.Equal(75f + 24f * share, f.amount, 3);
            });
            // For d = 10 the 3200 rpm key is 678 * 8.675 * 2 * 0.09125, about 1073.4.
            Assert.Equal(678f * (d - 1.325f) * 2f * 0.09125f, e.torqueCurve.keys.Single(k => k.time == 3200f).value, 2);
            // Math.Round rounds halves to even, so a displacement of 6.5 expects a 6 tank.
            Assert.Equal(Math.Round(d), e.T.F.maxC);
        }
    }

    [Fact]
    public void ApplySoundsTakesTheSourcesUnderTheNamedParent()
    {
        // A converted engine of 7.5 L or less is chosen so its sources must come from "Sounds"
        // rather than "SoundsBig".
        V8.V8engine v8 = Started(2, 1, 40).First(v => v.model != null && v.displacement <= 7.5f);
        enginescript e = v8.GetComponent<enginescript>(), stock = itemdatabase.d.gbus01engine.GetComponent<enginescript>();
        Transform sounds = v8.model.transform.Find("Sounds");
        Assert.Same(sounds.Find("Rev").GetComponent<AudioSource>(), e.SMotor);
        Assert.Same(sounds.Find("Idle").GetComponent<AudioSource>(), e.SAlap);
        Assert.Same(stock.SMotor.outputAudioMixerGroup, e.SMotor.outputAudioMixerGroup);
        Assert.Same(stock.SAlap.outputAudioMixerGroup, e.SAlap.outputAudioMixerGroup);
        // The stub bundle gives each AudioSource a clip named after its object, so Start and Stop
        // are checked by identity with those clips.
        Assert.Same(sounds.Find("Start").GetComponent<AudioSource>().clip, e.SStart);
        Assert.Same(sounds.Find("Stop").GetComponent<AudioSource>().clip, e.SStop);
        Assert.Null(v8.model.transform.Find("SoundsBig/Rev").GetComponent<AudioSource>().outputAudioMixerGroup);
    }
}
