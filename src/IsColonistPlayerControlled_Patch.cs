/*
 * Makes the player-controlled check also answer true for a drafted purification nova.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace ProtossMech
{
    [HarmonyPatch(typeof(Pawn), nameof(Pawn.IsColonistPlayerControlled), MethodType.Getter)]
    public static class IsColonistPlayerControlled_Patch
    {
        // 低优先级保证在大多数补丁之后运行
        [HarmonyPriority(Priority.Last)]
        public static void Postfix(Pawn __instance, ref bool __result)
        {
            // Only a false result is ever changed. The nova must be spawned, of the player
            // faction, not in a mental state, and drafted.
            if (__result) return;

            if (__instance.IsPurificationNova())
            {
                if (__instance.Spawned && __instance.Faction == Faction.OfPlayer && __instance.MentalStateDef == null)
                {
                    if (__instance.Drafted)
                    {
                        __result = true;
                    }
                }
            }
        }
    }
}
