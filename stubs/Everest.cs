// Stand-in for the game's mod loader, namespace Celeste.Mod: the module base classes, its registration, its
// logger and the attribute that names a mod's entities.
using System;
using System.Collections.Generic;

namespace Celeste.Mod
{
    public abstract class EverestModule
    {
        public abstract Type SettingsType { get; }
        public abstract Type SessionType { get; }
        public abstract Type SaveDataType { get; }

        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;
        public EverestModuleSaveData _SaveData;

        public abstract void Load();

        public abstract void Unload();
    }

    public abstract class EverestModuleSettings
    {
    }

    public abstract class EverestModuleSession
    {
    }

    public abstract class EverestModuleSaveData
    {
    }

    public static class Everest
    {
        /// <summary>
        /// Gives the module a new instance of each of its settings, session and save data types,
        /// then loads it.
        /// </summary>
        public static void Register(EverestModule module)
        {
            module._Settings = (EverestModuleSettings)Activator.CreateInstance(module.SettingsType);
            module._Session = (EverestModuleSession)Activator.CreateInstance(module.SessionType);
            module._SaveData = (EverestModuleSaveData)Activator.CreateInstance(module.SaveDataType);
            module.Load();
        }
    }

    public enum LogLevel
    {
        Verbose
    }

    public static class Logger
    {
        private static readonly Dictionary<string, LogLevel> levels = new Dictionary<string, LogLevel>();

        public static void SetLogLevel(string tag, LogLevel level)
        {
            levels[tag] = level;
        }
    }
}

namespace Celeste.Mod.Entities
{
    /// <summary>
    /// Names the map entity ids that the class is made for, through its (EntityData, Vector2)
    /// constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEntityAttribute : Attribute
    {
        public string[] IDs;

        public CustomEntityAttribute(params string[] ids)
        {
            IDs = ids;
        }
    }
}
