/*
 * Gives a pawn a reconstruction that restores its health and adds a configured hediff, then locks
 * for cooldownTicks. The Pawn.Kill prefix and the manual gizmo command both go through
 * CanReviveNow and RecordRevival, so they share one cooldown. used and lastUsedTick are saved with
 * the pawn, and the gizmo bar shows elapsed cooldown against its length.
 */
using Verse;
using System.Collections.Generic;
using RimWorld;
using HarmonyLib;
using UnityEngine;

namespace ProtossMech
{
    public class CompProperties_PurifierReconstruct : CompProperties
    {
        /// <summary>
        /// 6000 ticks is a tenth of a 60000-tick day.
        /// </summary>
        public int cooldownTicks = 6000; // 冷却时间（tick）
        /// <summary>
        /// Resolved by defName each time a reconstruction fires.
        /// </summary>
        public string reconstructHediff = "Hediff_Reconstruct"; // 复生后添加的hediff名

        public CompProperties_PurifierReconstruct()
        {
            compClass = typeof(PurifierReconstruct);
        }
    }

    public class PurifierReconstruct : ThingComp
    {
        public CompProperties_PurifierReconstruct Props => (CompProperties_PurifierReconstruct)props;
        public bool used = false;
        /// <summary>
        /// The -999999 default keeps the elapsed gap far above any cooldown before the first use.
        /// </summary>
        public int lastUsedTick = -999999;

        public bool CanReviveNow()
        {
            // Example with cooldown 6000 and last use at tick 10000: at tick 15000 the gap is 5000
            // and it refuses. At tick 16000 the gap is 6000, so used is cleared and it returns
            // true. The call can therefore change state as well as report it.
            if (used && Find.TickManager.TicksGame - lastUsedTick < Props.cooldownTicks)
                return false;
            if (used && Find.TickManager.TicksGame - lastUsedTick >= Props.cooldownTicks)
                used = false; // 冷却结束，能复活了
            return !used;
        }

        public void RecordRevival()
        {
            used = true;
            lastUsedTick = Find.TickManager.TicksGame;
        }

        public override void PostExposeData()
        {
            Scribe_Values.Look(ref used, "used", false);
            Scribe_Values.Look(ref lastUsedTick, "lastUsedTick", -999999);
        }

        // 添加能量条显示组件方法
        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            // 先输出父类的原有指令（如果有）
            foreach (Gizmo g in base.CompGetGizmosExtra())
                yield return g;

            // Parent gizmos are always yielded first; the bar and button go only to the single
            // selected parent.
            if (Find.Selector.SingleSelectedThing != this.parent) yield break;

            // 1. 计算当前状态
            // 如果 used = true，说明最近用过，当前值为已冷却时间
            // 如果 used = false，说明可用，填满进度条
            int ticksPassed = Find.TickManager.TicksGame - lastUsedTick;
            // When ready the bar is full; while cooling it shows ticks since the last use, such as
            // 1500 of 6000.
            float cooldownCurrent = used ? ticksPassed : Props.cooldownTicks;
            float cooldownMax = Props.cooldownTicks;

            // 2. 绘制状态条
            yield return new Gizmo_PurifierCooldownStatus
            {
                cooldownTicksCurrent = cooldownCurrent,
                cooldownTicksMax = cooldownMax
            };

            // 手动触发重构的指令按钮
            Command_Action manualCommand = new Command_Action
            {
                defaultLabel = "ProtossMech.Ability.Reconstruction.Label".Translate(),
                defaultDesc = "ProtossMech.Ability.Reconstruction.Description".Translate(),
                icon = ContentFinder<Texture2D>.Get("Things/Abilities/Reconstruction", true),
                action = () =>
                {
                    if (CanReviveNow())
                    {
                        Pawn pawn = parent as Pawn;
                        if (pawn != null)
                        {
                            // Same steps as the Kill prefix, run on demand; RecordRevival
                            // afterwards starts the shared cooldown.
                            pawn.health.Reset();
                            HediffDef def = HediffDef.Named(Props.reconstructHediff);
                            if (def != null)
                                pawn.health.AddHediff(HediffMaker.MakeHediff(def, pawn));
                            RecordRevival();
                        }
                    }
                    else
                    {
                        Messages.Message("ProtossMech.Ability.Reconstruction.NotReady".Translate(), MessageTypeDefOf.RejectInput, false);
                    }
                }
            };

            // This second CanReviveNow call can clear used while gizmos are built. The remaining
            // time is the cooldown minus the elapsed ticks.
            if (!CanReviveNow())
            {
                // 计算剩余冷却时间
                string remainingTime = (Props.cooldownTicks - (Find.TickManager.TicksGame - lastUsedTick)).ToStringTicksToPeriod();
                manualCommand.Disable("ProtossMech.Ability.Reconstruction.Cooldown".Translate(remainingTime));
            }

            yield return manualCommand;
        }
    }
}
