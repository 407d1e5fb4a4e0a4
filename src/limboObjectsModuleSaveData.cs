/*
 * Per-save data type for this mod, which declares no fields.
 */
namespace Celeste.Mod.limboObjects;

public class limboObjectsModuleSaveData : EverestModuleSaveData {
}
