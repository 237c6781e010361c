/*
 * Swaps about half of the bus engines for a diesel V8 model and retunes them. dbLoad loads the V8
 * model from an asset bundle into a static field and adds the V8engine component to the bus engine
 * prefabs in the item database. OnLoad adds the component to the engines of existing cars with
 * save id 25 when mainscript.M.load is false. Each V8engine seeds a random generator from its
 * item's idInSave and the game seed in Start, so the same item always gets the same outcome.
 * Converted engines get a new model, caps, sounds, fuel, oil and torque, and then Size scales
 * look, label, sound set, fuel and torque by a random displacement.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using System.Linq;
using TLDLoader;

namespace DIESEL_V8ENGINE
{
	public class DIESEL_V8ENGINE : Mod
	{
        /// <summary>
        /// Holds the V8 model prefab shared by every instance. It stays null until dbLoad runs, and
        /// that null check is also what makes dbLoad load only once.
        /// </summary>
        public static GameObject engine;
        public float displacement;

        public override string ID => "DIESEL_V8ENGINE"; //Your mod ID (unique)
        public override string Name => "Diesel V8 Engines"; //You mod name
        public override string Author => "Alex Rowan, Sam Birch, Jo Birch"; //Your Username
        public override string Version => "3.0.0.0"; //Version
        public override bool UseAssetsFolder => true;

        /// <summary>
        /// Every car whose tosaveitemscript id is 25 and that has an engine gets a V8engine, which
        /// decides in its own Start whether to convert.
        /// </summary>
        public override void OnLoad()
        {
            if (!mainscript.M.load)
            {
                foreach(carscript c in mainscript.M.Cars)
                {
                    if (c.Engine != null && c.GetComponent<tosaveitemscript>().id == 25)
                    {
                        c.Engine.gameObject.AddComponent<V8engine>();
                    }
                }
            }
		}

        public override void OnGUI()
        {
            //Called while drawing the UI;
        }

        public override void Update()
        {
            //Called once per frame when the game is running;
        }

        public override void OnMenuLoad() { } 
        public override bool LoadInMenu => false;

        public override void dbLoad()
        {
            // The loading and the prefab changes below happen only while the static model is still
            // null.
            if (engine == null)
            {
                AssetBundle bundle = LoadAssets.LoadBundle(this, "v8engine");
                // When the bundle holds several GameObjects, the last one returned is kept.
                foreach (GameObject asset in bundle.LoadAllAssets<GameObject>())
                {
                    engine = asset;
                }
                // Unload(false) frees the bundle but keeps the loaded prefab usable.
                bundle.Unload(false);

                // Putting the component on the database prefabs makes engines spawned from them
                // carry V8engine: the loose engine and those inside both full buses.
                itemdatabase.d.gbus01engine.AddComponent<V8engine>();
                itemdatabase.d.gbus01full.GetComponentInChildren<enginescript>().gameObject.AddComponent<V8engine>();
                itemdatabase.d.gbus03full.GetComponentInChildren<enginescript>().gameObject.AddComponent<V8engine>();
            }
        }
        public override bool LoadInDB => true;

        /// <summary>
        /// DisallowMultipleComponent allows only one V8engine per GameObject.
        /// </summary>
        [DisallowMultipleComponent]
        public class V8engine : MonoBehaviour
        {
            /// <summary>
            /// Liters, from 5.9 to 14.0, set in Start and read by Size.
            /// </summary>
            public float displacement;
            public GameObject model;
            /// <summary>
            /// Seeded per item, so reloading a save repeats the same draws in the same order. The
            /// order of Next calls in Start must stay fixed or saved engines change.
            /// </summary>
            public System.Random rand;

            /// <summary>
            /// This instance field shadows the outer static engine, which is why the model prefab
            /// is read as DIESEL_V8ENGINE.engine.
            /// </summary>
            public enginescript engine;
            public carscript car;

            public void Start()
            {
                // Example: idInSave 40 and seed 3 give seed 40 - 21 = 19.
                rand = new System.Random(gameObject.GetComponent<tosaveitemscript>().idInSave - mainscript.M.seed * 7);
                // Next(0, 2) yields 0 or 1, so about half of the engines stay stock and leave
                // here.
                if (rand.Next(0, 2) != 1)
                {
                    return;
                }

                // These collider and cap changes run after the coin flip, so stock engines keep
                // their own.
                Transform collider = transform.Find("Collider");
                for (int i = 0; i < collider.childCount; i++)
                {
                    collider.GetChild(i).gameObject.SetActive(false);
                }
                collider.localPosition = new Vector3(0f, -0.034f, 0.03f);
                collider.localScale = new Vector3(0.6f, 1f, 0.7f);

                transform.Find("TMove/Cap1").gameObject.SetActive(false);

                engine = gameObject.GetComponent<enginescript>();

                // Box-collider objects outside any attachablescript are switched off briefly. The
                // GetComponentsInChildren call below then skips their inactive renderers, so those
                // stay visible while the rest of the stock mesh is hidden.
                BoxCollider[] colliders = gameObject.GetComponentsInChildren<BoxCollider>();
                foreach (BoxCollider col in colliders)
                {
                    if (col.GetComponentInParent<attachablescript>() == null)
                    {
                        col.gameObject.SetActive(false);
                    }
                }

                MeshRenderer[] rends = engine.GetComponentsInChildren<MeshRenderer>();

                // All collected colliders were active when found, so this restores exactly the
                // ones switched off above.
                foreach (BoxCollider col in colliders)
                {
                    if (!col.gameObject.activeSelf)
                    {
                        col.gameObject.SetActive(true);
                    }
                }
                for (int i = 0; i < rends.Length; i++)
                {
                    rends[i].enabled = false;
                }

                // The model is parented to TMove with worldPositionStays false, so the values
                // below are local to TMove. Size later replaces the scale of 2.
                model = Instantiate(DIESEL_V8ENGINE.engine, engine.TMove, false);
                model.transform.localScale = new Vector3(2, 2, 2);
                model.transform.localPosition = new Vector3(0f, -0.087f, 0.003f);
                model.transform.localEulerAngles = Vector3.zero;

                // true keeps its world position while moving it directly under the engine root.
                engine.T.transform.SetParent(gameObject.transform, true);

                tankcapscript topCap = null;   
                tankcapscript bottomCap = null;
                // A cap whose object name contains "(1)" becomes the bottom cap and any other
                // becomes the top; with several of a kind, the last one wins. The loop and UpdCap
                // calls below expect both caps to be found.
                tankcapscript[] caps = engine.gameObject.GetComponentsInChildren<tankcapscript>();
                foreach (tankcapscript cap in caps)
                {
                    if (!cap.gameObject.name.Contains("(1)"))
                        topCap = cap;
                    else
                        bottomCap = cap;
                }
                // Points each cap at the cap, open and closed transforms named in the V8 model and
                // moves it to its closed position. The transform named VeeAyteFehn becomes the
                // only entry in TRot.
                Transform[] capTransforms = gameObject.GetComponentsInChildren<Transform>();
                foreach (Transform t in capTransforms)
                {
                    if (t.name == "CappyTop")
                        topCap.TCap = t;
                    if (t.name == "CappyTopOpen")
                        topCap.TOpen = t;
                    if (t.name == "CappyTopClosed")
                    {
                        topCap.TClosed = t;
                        topCap.transform.position = t.position;
                    }
                    if (t.name == "CappyBottom")
                        bottomCap.TCap = t;
                    if (t.name == "CappyBottomOpen")
                        bottomCap.TOpen = t;
                    if (t.name == "CappyBottomClosed")
                    {
                        bottomCap.TClosed = t;
                        bottomCap.transform.position = t.position;
                    }
                    if (t.name == "VeeAyteFehn")
                        engine.TRot = new Transform[] { t };
                }
                topCap.UpdCap(false);
                bottomCap.UpdCap(false);

                // Runs after engine is assigned, since ApplySounds reads mixer groups through that
                // field.
                ApplySounds(engine, "Sounds");

                // Size later overwrites these amounts, setting type and amount for every fluid.
                foreach (mainscript.fluid fluid in engine.FuelConsumption.fluids)
                {
                    fluid.amount *= 2.5f;
                }
                engine.maxEngineRotate = -75f;
                engine.minSuppliedFuel = 1f;
                engine.Oilfluid = mainscript.fluidenum.G40DRAERLY;
                engine.oilTolerationMin = 0f;
                engine.oilTolerationMax = 0.9f;
                engine.OilConsumptionModifier = 2f;
                engine.maxRpm = 5295f;
                engine.starterRpm = 900f;
                engine.maxMotorPitch = 1.2f;
                engine.FuelConsumption.maxC *= 100;
                engine.maxAlapPitch = 0.5f;
                engine.minAlapPitch = 0.45f;
                engine.minMotorPitch = 0.45f;
                engine.SMaxAlapSound = 16;
                engine.SMaxMotorSound = 16;
                engine.startChance = 0.6f;
                engine.noOverHeat = false;
                engine.rpmChangeModifier = 1f;
                // Base torque by rpm. Size multiplies every value by a displacement factor, so the
                // 678 peak at 3200 rpm becomes about 1073 at 10.0 L.
                engine.torqueCurve = new AnimationCurve(new Keyframe[]{
                    new Keyframe(0f, 0f),
                    new Keyframe(700f, 140f),
                    new Keyframe(800f, 150f),
                    new Keyframe(900f, 160f),
                    new Keyframe(1000f, 170f),
                    new Keyframe(1100f, 180f),
                    new Keyframe(1150f, 190f),
                    new Keyframe(1175f, 200f),
                    new Keyframe(1200f, 205f),
                    new Keyframe(1300f, 225f),
                    new Keyframe(1400f, 250f),
                    new Keyframe(1500f, 260f),
                    new Keyframe(1600f, 270f),
                    new Keyframe(1700f, 280f),
                    new Keyframe(1800f, 290f),
                    new Keyframe(1900f, 300f),
                    new Keyframe(2000f, 350f),
                    new Keyframe(2100f, 400f),
                    new Keyframe(2200f, 450f),
                    new Keyframe(2300f, 500f),
                    new Keyframe(2400f, 550f),
                    new Keyframe(2500f, 600f),
                    new Keyframe(2600f, 620f),
                    new Keyframe(2700f, 630f),
                    new Keyframe(2800f, 640f),
                    new Keyframe(2900f, 645f),
                    new Keyframe(3000f, 655f),
                    new Keyframe(3100f, 665f),
                    new Keyframe(3200f, 678f),
                    new Keyframe(3300f, 670f),
                    new Keyframe(3400f, 655f),
                    new Keyframe(3500f, 630f),
                    new Keyframe(3600f, 625f),
                    new Keyframe(3700f, 620f),
                    new Keyframe(3800f, 605f),
                    new Keyframe(3900f, 600f),
                    new Keyframe(4000f, 575f),
                    new Keyframe(4100f, 550f),
                    new Keyframe(4200f, 505f),
                    new Keyframe(4300f, 450f),
                    new Keyframe(4400f, 435f),
                    new Keyframe(4500f, 430f),
                    new Keyframe(4600f, 425f),
                    new Keyframe(4700f, 420f),
                    new Keyframe(4725f, 415f),
                    new Keyframe(4750f, 410f),
                    new Keyframe(4775f, 405f),
                    new Keyframe(4800f, 400f),
                    new Keyframe(4900f, 375f),
                    new Keyframe(5000f, 350f),
                    new Keyframe(5050f, 325f),
                    new Keyframe(5100f, 305f),
                    new Keyframe(5150f, 250f),
                    new Keyframe(5200f, 200f),
                    new Keyframe(5300f, 175f),
                    new Keyframe(5400f, 50f),
                    new Keyframe(5500f, 25f),
                    new Keyframe(5595f, 5f),
                });

                // Next(59, 140) returns 59 to 139, giving 5.9 to 13.9 L. At 13.0 or more, a second
                // draw of 1 or 2 adds 0.1 half the time, so 13.9 can become 14.0.
                displacement = rand.Next(59, 140) / 10f;
                if (displacement >= 13f && rand.Next(1, 3) == 2)
                {
                    displacement += 0.1f;
                }

                // Size must come last, as it reads the model, fluids and curve set up above.
                Size();
            }

            /// <summary>
            /// Applies displacement to sound set, model scale, label, fuel, torque and
            /// engine.T.F.maxC. It assumes Start has set model and engine, and each call scales the
            /// torque curve again.
            /// </summary>
            public void Size()
            {
                // Above 7.5 L the SoundsBig sources replace the ones taken from Sounds.
                if (displacement > 7.5f)
                {
                    this.ApplySounds(gameObject.GetComponent<enginescript>(), "SoundsBig");
                }

                // InverseLerp maps 5.9..14 to 0..1. Example: 10.0 L gives 0.506 and a scale of
                // about 2.00.
                model.transform.localScale = Vector3.one * Mathf.Lerp(1.9f, 2.1f, Mathf.InverseLerp(5.9f, 14, displacement));
                // Example: 10.0 gives the label 10.0L IC V8.
                string label = displacement.ToString("F1") + "L IC V8";

                UnityEngine.UI.Text[] texts = model.GetComponentsInChildren<UnityEngine.UI.Text>();
                foreach (UnityEngine.UI.Text t in texts)
                {
                    // Every label takes the font material of a text in the
                    // itemdatabase.d.btelefonfulke prefab.
                    t.material = itemdatabase.d.btelefonfulke.GetComponentInChildren<UnityEngine.UI.Text>().material;
                    t.text = label;
                }

                foreach (mainscript.fluid fluid in engine.FuelConsumption.fluids)
                {
                    fluid.type = mainscript.fluidenum.diesellic;
                    // Example: 10.0 L gives 75 + 24 × 0.506 ≈ 87.1.
                    fluid.amount = Mathf.Lerp(75f, 99f, Mathf.InverseLerp(5.9f, 14, displacement));
                }

                Keyframe[] keys = engine.torqueCurve.keys;
                for (int i = 0; i < keys.Length; i++)
                {
                    // The factor is (d - 1.325) × 2 × 0.09125: about 0.83 at 5.9 L, 1.58 at 10.0 L
                    // and 2.31 at 14.0 L.
                    keys[i].value = keys[i].value * ((displacement - 1.325f) * 2f) * 0.09125f;
                }

                // AnimationCurve.keys returns a copy, so the scaled array must be assigned back
                // for the curve to change.
                engine.torqueCurve.keys = keys;
                // Rounds to whole liters, so 13.9 becomes 14.
                engine.T.F.maxC = Mathf.RoundToInt(displacement);
                engine.SMinAlapRpm = 800f;
                engine.SMaxAlapRpm = 1400f;
                engine.SMinMotorRpm = 650f;
            }

            /// <summary>
            /// Among AudioSources whose parent is named Name, Rev becomes SMotor and Idle becomes
            /// SAlap, each taking the mixer group of the source it replaces. Start and Stop supply
            /// only clips. Mixer groups come from the instance field engine, the same enginescript
            /// both callers pass as Engine.
            /// </summary>
            public void ApplySounds(enginescript Engine, string Name)
            {
                AudioSource[] sounds = gameObject.GetComponentsInChildren<AudioSource>();
                foreach (AudioSource source in sounds)
                {
                    // Sources without a parent are skipped.
                    if (source.transform.parent != null && source.transform.parent.name == Name)
                    {
                        if (source.gameObject.name == "Rev")
                        {
                            source.outputAudioMixerGroup = engine.SMotor.outputAudioMixerGroup;
                            Engine.SMotor = source;
                        }
                        else if (source.gameObject.name == "Idle")
                        {
                            source.outputAudioMixerGroup = engine.SAlap.outputAudioMixerGroup;
                            Engine.SAlap = source;
                        }

                        if (source.gameObject.name == "Start")
                        {
                            Engine.SStart = source.clip;
                        }
                        if (source.gameObject.name == "Stop")
                        {
                            Engine.SStop = source.clip;
                        }
                    }
                }
            }
        }
    }
}
