// Stand-in for the mod loader BepInEx (IL2CPP): the plug-in attribute and base class, the config path, and the
// loader's own part: finding the plug-in class in an assembly, creating it and calling Load().
using System.Reflection;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public abstract void Load();
    }

    public static class IL2CPPChainloader
    {
        public static List<BasePlugin> LoadPlugins(Assembly assembly)
        {
            var plugins = new List<BasePlugin>();
            foreach (var type in assembly.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
            {
                var plugin = (BasePlugin)Activator.CreateInstance(type)!;
                plugin.Load();
                plugins.Add(plugin);
            }
            return plugins;
        }
    }
}
