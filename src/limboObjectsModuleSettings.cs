/*
 * Settings type for this mod, which declares no options of its own.
 */
namespace Celeste.Mod.limboObjects;

public class limboObjectsModuleSettings : EverestModuleSettings {
}
