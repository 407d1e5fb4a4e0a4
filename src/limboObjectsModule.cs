/*
 * Registers the mod with Everest and exposes typed static shortcuts to its settings, session and
 * save data. These shortcuts work only after the constructor has set Instance.
 */
using System;
using Monocle;

namespace Celeste.Mod.limboObjects;

public class limboObjectsModule : EverestModule
{
    public static limboObjectsModule Instance { get; private set; }

    public override Type SettingsType => typeof(limboObjectsModuleSettings);
    /// <summary>
    /// Casts the base module's _Settings to this mod's type; Everest builds that object from
    /// SettingsType.
    /// </summary>
    public static limboObjectsModuleSettings Settings => (limboObjectsModuleSettings)Instance._Settings;

    public override Type SessionType => typeof(limboObjectsModuleSession);
    public static limboObjectsModuleSession Session => (limboObjectsModuleSession)Instance._Session;

    public override Type SaveDataType => typeof(limboObjectsModuleSaveData);
    public static limboObjectsModuleSaveData SaveData => (limboObjectsModuleSaveData)Instance._SaveData;

    public limboObjectsModule()
    {
        Instance = this;
        Logger.SetLogLevel(nameof(limboObjectsModule), LogLevel.Verbose);
    }

    public override void Load()
    {
    }

    public override void Unload()
    {
    }
}
