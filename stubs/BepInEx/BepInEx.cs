// Stand-in of the BepInEx plug-in loader: plug-in base class, its attributes, the log source and the loader call.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        // Nothing reads the dependency: the host loads the plug-ins it is given.
        public BepInDependency(string guid)
        {
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }

        // AddComponent runs this before Awake, so Logger is ready in Awake.
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource((info != null) ? info.Name : GetType().Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.Out.WriteLine("[Info   :" + SourceName + "] " + data);
        }

        public void LogWarning(object data)
        {
            Console.Out.WriteLine("[Warning:" + SourceName + "] " + data);
        }

        public void LogError(object data)
        {
            Console.Out.WriteLine("[Error  :" + SourceName + "] " + data);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Creates an active GameObject named after each [BepInPlugin] class's guid and adds the
        // class to it, so its Awake runs. Returns the plug-in instances.
        public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
        {
            List<BaseUnityPlugin> plugins = new List<BaseUnityPlugin>();
            foreach (Type type in assembly.GetTypes())
            {
                BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
                if (info == null || type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type))
                {
                    continue;
                }
                GameObject host = new GameObject(info.GUID);
                plugins.Add((BaseUnityPlugin)host.AddComponent(type));
            }
            return plugins;
        }
    }
}
