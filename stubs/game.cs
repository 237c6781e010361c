// Stand-in for the game's own classes (global namespace): the fields the mod reads and sets, and the item database's stock prefabs in their plainest form.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// Holds the game state the mod reads through two static instances, mainscript.M and
/// itemdatabase.d, which stay null until the caller assigns them. Build makes one engine prefab and
/// two bus prefabs, and each bus instantiates that engine under itself as its Engine. The engine
/// carries a tosaveitemscript, a tank of capacity 5, petrol consumption and a torque curve; a
/// separate phone prefab holds a Display with a Text.
/// </summary>
public class mainscript
{
    public static mainscript M;
    public bool load;
    public int seed;
    public List<carscript> Cars = new List<carscript>();

    public class fluid
    {
        public fluidenum type;
        public float amount;
    }

    public enum fluidenum
    {
        petrol,
        G40DRAERLY,
        diesellic
    }
}

public class fluidcontainer
{
    public List<mainscript.fluid> fluids = new List<mainscript.fluid>();
    public float maxC;
}

public class carscript : MonoBehaviour
{
    public enginescript Engine;
}

public class tosaveitemscript : MonoBehaviour
{
    public int id;
    public int idInSave;
}

public class attachablescript : MonoBehaviour { }

public class tankscript : MonoBehaviour
{
    public fluidcontainer F = new fluidcontainer();
}

public class tankcapscript : MonoBehaviour
{
    public Transform TCap, TOpen, TClosed;

    /// <summary>
    /// Puts the cap at its open or closed transform.
    /// </summary>
    public void UpdCap(bool open)
    {
        TCap.position = (open ? TOpen : TClosed).position;
    }
}

public class enginescript : MonoBehaviour
{
    public Transform TMove;
    public Transform[] TRot;
    public tankscript T;
    public AudioSource SMotor, SAlap;
    public AudioClip SStart, SStop;
    public fluidcontainer FuelConsumption = new fluidcontainer();
    public mainscript.fluidenum Oilfluid;
    public AnimationCurve torqueCurve;
    public bool noOverHeat;
    public float maxEngineRotate, minSuppliedFuel, oilTolerationMin, oilTolerationMax, OilConsumptionModifier, maxRpm, starterRpm, rpmChangeModifier, startChance;
    public float maxMotorPitch, minMotorPitch, maxAlapPitch, minAlapPitch, SMaxAlapSound, SMaxMotorSound, SMinAlapRpm, SMaxAlapRpm, SMinMotorRpm;
}

public class itemdatabase
{
    public static itemdatabase d;
    public GameObject gbus01engine, gbus01full, gbus03full, btelefonfulke;

    /// <summary>
    /// Builds the stock prefabs, as the game does when it loads its database.
    /// </summary>
    public static itemdatabase Build()
    {
        itemdatabase db = new itemdatabase { gbus01engine = Engine() };
        db.gbus01full = Bus("gbus01full", db.gbus01engine);
        db.gbus03full = Bus("gbus03full", db.gbus01engine);
        db.btelefonfulke = new GameObject("btelefonfulke");
        Child(db.btelefonfulke.transform, "Display", typeof(Text)).GetComponent<Text>().material = new Material { name = "Font Material" };
        return db;
    }

    static GameObject Child(Transform parent, string name, params System.Type[] components)
    {
        GameObject g = new GameObject(name);
        foreach (System.Type type in components)
        {
            g.AddComponent(type);
        }
        g.transform.SetParent(parent, false);
        return g;
    }

    static AudioSource Sound(Transform parent, string name)
    {
        AudioSource source = Child(parent, name, typeof(AudioSource)).GetComponent<AudioSource>();
        source.outputAudioMixerGroup = new AudioMixerGroup { name = name };
        return source;
    }

    static GameObject Engine()
    {
        GameObject g = new GameObject("gbus01engine");
        g.AddComponent<tosaveitemscript>();
        enginescript e = g.AddComponent<enginescript>();
        Transform collider = Child(g.transform, "Collider").transform;
        Child(collider, "Block", typeof(BoxCollider));
        Child(collider, "Head", typeof(BoxCollider));
        e.TMove = Child(g.transform, "TMove").transform;
        e.TMove.localPosition = new Vector3(0f, 0.5f, 0f);
        Child(e.TMove, "Cap1");
        Child(g.transform, "FuelCap", typeof(tankcapscript)).transform.localPosition = new Vector3(0.25f, 1f, 0f);
        Child(g.transform, "FuelCap (1)", typeof(tankcapscript)).transform.localPosition = new Vector3(0.25f, -1f, 0f);
        e.T = Child(e.TMove, "Tank", typeof(tankscript)).GetComponent<tankscript>();
        e.T.transform.localPosition = new Vector3(0f, 0.25f, 1f);
        e.T.F.maxC = 5f;
        Transform audio = Child(g.transform, "Audio").transform;
        e.SMotor = Sound(audio, "Rev");
        e.SAlap = Sound(audio, "Idle");
        e.SStart = new AudioClip { name = "StockStart" };
        e.SStop = new AudioClip { name = "StockStop" };
        e.FuelConsumption.fluids.Add(new mainscript.fluid { type = mainscript.fluidenum.petrol, amount = 1f });
        e.FuelConsumption.maxC = 0.01f;
        e.torqueCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(2500f, 300f), new Keyframe(4500f, 200f));
        Child(g.transform, "EngineMesh", typeof(MeshRenderer));
        Child(g.transform, "Mount", typeof(BoxCollider), typeof(MeshRenderer));
        Child(g.transform, "Alternator", typeof(attachablescript), typeof(BoxCollider), typeof(MeshRenderer));
        return g;
    }

    static GameObject Bus(string name, GameObject engine)
    {
        GameObject g = new GameObject(name);
        // Every bus prefab gets id 25 here, and the example overwrites it on each car it spawns.
        g.AddComponent<tosaveitemscript>().id = 25;
        g.AddComponent<carscript>().Engine = Object.Instantiate(engine, g.transform, false).GetComponent<enginescript>();
        return g;
    }
}
