/*
 * Runs when the mod loads and applies every Harmony patch in this assembly under one id.
 */
using HarmonyLib;
using Verse;

namespace ProtossMech
{
    // Harmony初始化类
    public class HarmonyInitial : Verse.Mod
    {
        public HarmonyInitial(ModContentPack content) : base(content)
        {
            var harmony = new Harmony("ProtossMech.Main");
            harmony.PatchAll();
        }
    }
}
