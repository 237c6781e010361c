// The example: does the game's and the loader's part around the mod on the stand-ins of stubs/, then prints each car's engine.
using System;
using System.Linq;
using UnityEngine;
using V8 = DIESEL_V8ENGINE.DIESEL_V8ENGINE;

bool load = args.Length > 1 && args[1] == "load";
int[][] pairs = args.Skip(load ? 2 : 1).Select(Pair).ToArray();
if (!int.TryParse(args.FirstOrDefault(), out int seed) || pairs.Length == 0 || pairs.Contains(null))
{
    Console.Error.WriteLine("usage: dotnet run --project example -- SEED [load] ID:IDINSAVE ...");
    return 1;
}

// The game: its database, its main script and the cars already in the world.
itemdatabase.d = itemdatabase.Build();
mainscript.M = new mainscript { seed = seed, load = load };
for (int i = 0; i < pairs.Length; i++)
{
    Spawn(i % 2 == 0 ? itemdatabase.d.gbus01full : itemdatabase.d.gbus03full, pairs[i][1]).GetComponent<tosaveitemscript>().id = pairs[i][0];
}

// The loader.
V8 mod = new V8();
Console.WriteLine($"{mod.Name} {mod.Version} by {mod.Author}");
if (mod.LoadInDB)
    mod.dbLoad();
mod.OnLoad();

// The game spawns a bus from the database, then the engine calls Start before the first frame.
Spawn(itemdatabase.d.gbus01full, pairs.Max(p => p[1]) + 1);
foreach (V8.V8engine v8 in mainscript.M.Cars.SelectMany(c => c.GetComponentsInChildren<V8.V8engine>()))
{
    v8.Start();
}

foreach (carscript car in mainscript.M.Cars)
{
    V8.V8engine v8 = car.GetComponentInChildren<V8.V8engine>();
    enginescript e = car.Engine;
    string result = v8 == null ? "no V8engine" : v8.model == null ? "V8engine, stock" :
        $"V8engine, converted: {v8.displacement:F1} L, label '{v8.model.GetComponentInChildren<UnityEngine.UI.Text>().text}', " +
        $"fuel {e.FuelConsumption.fluids[0].type} {e.FuelConsumption.fluids[0].amount:F2}, peak torque {e.torqueCurve.keys.Max(k => k.value):F0}, " +
        $"tank {e.T.F.maxC}, sounds {e.SMotor.transform.parent.name}";
    Console.WriteLine($"car id {car.GetComponent<tosaveitemscript>().id}, idInSave {e.GetComponent<tosaveitemscript>().idInSave}: {result}");
}
return 0;

static int[] Pair(string arg)
{
    string[] parts = arg.Split(':');
    return parts.Length == 2 && int.TryParse(parts[0], out int id) && int.TryParse(parts[1], out int idInSave) ? new[] { id, idInSave } : null;
}

static carscript Spawn(GameObject prefab, int idInSave)
{
    carscript car = UnityEngine.Object.Instantiate(prefab, null, false).GetComponent<carscript>();
    car.Engine.GetComponent<tosaveitemscript>().idInSave = idInSave;
    mainscript.M.Cars.Add(car);
    return car;
}
