// Stand-in for the game's mod loader (TLDLoader): the Mod members a mod overrides, and the bundle lookup in its assets folder.
using System.IO;
using UnityEngine;

namespace TLDLoader
{
    public abstract class Mod
    {
        public abstract string ID { get; }
        public abstract string Name { get; }
        public abstract string Author { get; }
        public abstract string Version { get; }
        public virtual bool UseAssetsFolder => false;
        public virtual bool LoadInDB => false;
        public virtual bool LoadInMenu => false;

        public virtual void dbLoad() { }
        public virtual void OnLoad() { }
        public virtual void OnMenuLoad() { }
        public virtual void OnGUI() { }
        public virtual void Update() { }
    }

    public static class LoadAssets
    {
        /// <summary>
        /// Reads Assets/&lt;mod ID&gt;/&lt;name&gt; beside the mod's assembly.
        /// </summary>
        public static AssetBundle LoadBundle(Mod mod, string name)
        {
            return AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(mod.GetType().Assembly.Location), "Assets", mod.ID, name));
        }
    }
}
