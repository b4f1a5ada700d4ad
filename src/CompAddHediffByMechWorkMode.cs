/*
 * Keeps a hediff on a mech's overseer whose severity counts how many of that overseer's mechs are
 * in a control group set to the configured work mode. The comp remembers the last overseer and
 * mode it saw and saves them. Every 250 ticks it compares them with the current ones and, when
 * either differs, takes one stack from the old overseer and gives one to the new. Spawning counts
 * the mech in and despawning counts it out, so a despawn followed by a fresh spawn nets to no
 * change.
 */
using Verse;
using RimWorld;

namespace ProtossMech
{
    /// <summary>
    /// 组件属性：给对应机械师输出计数检查的工作模式和添加的 Hediff
    /// </summary>
    public class CompProperties_AddHediffByMechWorkMode : CompProperties
    {
        public MechWorkModeDef workModeDef;
        public HediffDef hediffDef;

        public CompProperties_AddHediffByMechWorkMode()
        {
            compClass = typeof(Comp_AddHediffByMechWorkMode);
        }
    }

    /// <summary>
    /// 添加指定 Hediff
    /// 只要对应机械师WorkMode发生变化，那么：
    /// 旧WorkMode为指定值，则扣除对应hediff层数。
    /// 新WorkMode是指定值，则添加/增加对应hediff层数。
    /// 使用hediff层数来实现多机体同时检查的效果。
    /// </summary>
    public class Comp_AddHediffByMechWorkMode : ThingComp
    {
        private CompProperties_AddHediffByMechWorkMode Props => (CompProperties_AddHediffByMechWorkMode)this.props;

        /// <summary>
        /// Together these say whether this mech currently holds a stack and on which overseer.
        /// </summary>
        private MechWorkModeDef lastKnownMode = null;
        private Pawn lastKnownMechanitor = null;

        public override void PostExposeData()
        {
            base.PostExposeData();
            // Saved so that a loaded game does not count the mech a second time into the hediff,
            // which is saved already.
            Scribe_Defs.Look(ref lastKnownMode, "lastKnownMode");
            Scribe_References.Look(ref lastKnownMechanitor, "lastKnownMechanitor");
        }

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            // After a load the saved fields already match the hediff, so only a fresh spawn counts
            // the mech in.
            if (!respawningAfterLoad)
            {
                lastKnownMechanitor = (this.parent as Pawn)?.GetOverseer();
                lastKnownMode = GetCurrentWorkMode();
                if (lastKnownMechanitor != null && lastKnownMode == Props.workModeDef)
                {
                    ChangeStackOnMechanitor(lastKnownMechanitor, 1);
                }
            }
        }

        /// <summary>
        /// Runs on every despawn, not only on death. The fields are kept, and a later fresh spawn
        /// rereads them and adds the stack back.
        /// </summary>
        public override void PostDeSpawn(Map map, DestroyMode mode = DestroyMode.Vanish)
        {
            // 取消死亡的机械单位hediff。
            if (lastKnownMechanitor != null && lastKnownMode == Props.workModeDef)
            {
                    ChangeStackOnMechanitor(lastKnownMechanitor, -1);
            }
            base.PostDeSpawn(map, mode);
        }

        public override void CompTick()
        {
            base.CompTick();
            // Pawns get no rare ticks, so the check runs from the normal tick every 250 ticks.
            if (parent.IsHashIntervalTick(250)) CompTickRare();
        }

        public override void CompTickRare()
        {
            base.CompTickRare();

            Pawn mech = this.parent as Pawn;
            if (mech == null) return;

            Pawn currentMechanitor = mech.GetOverseer();
            MechWorkModeDef currentMode = GetCurrentWorkMode();

            // Example: moving the mech from a group in the tracked mode to a group in another mode
            // keeps the overseer but changes the mode, so one stack is removed and none is added.
            bool changed = (currentMechanitor != lastKnownMechanitor) || (currentMode != lastKnownMode);

            // 没变化则不需要做什么
            if (!changed) return;

            // 变化了，先处理旧机械师/旧模式
            if (lastKnownMechanitor != null)
            {
                // 如果旧模式是我们关心的，则去掉 1 层
                if (lastKnownMode == Props.workModeDef)
                {
                    ChangeStackOnMechanitor(lastKnownMechanitor, -1);
                }
            }

            // 再处理新机械师/新模式
            if (currentMechanitor != null)
            {
                // 如果新模式是我们关心的，则加 1 层
                if (currentMode == Props.workModeDef)
                {
                    ChangeStackOnMechanitor(currentMechanitor, 1);
                }
            }

            // 记录最新状态
            lastKnownMechanitor = currentMechanitor;
            lastKnownMode = currentMode;
        }

        /// <summary>
        /// 获取当前机械体的工作模式
        /// </summary>
        private MechWorkModeDef GetCurrentWorkMode()
        {
            Pawn mech = this.parent as Pawn;
            Pawn currentMechanitor = mech?.GetOverseer();
            // With no overseer, no mechanitor tracker or no group, the mode is null, and the tick
            // then remembers null like any other mode.
            if (currentMechanitor == null || currentMechanitor.mechanitor == null)
            {
                return null;
            }

            MechanitorControlGroup controlGroup = currentMechanitor.mechanitor.GetControlGroup(mech);
            return controlGroup?.WorkMode;
        }

        /// <summary>
        /// 调整或创建/移除指定机械师身上的 Hediff 层数
        /// </summary>
        private void ChangeStackOnMechanitor(Pawn mechanitor, int change)
        {
            // A dead overseer's hediff is not changed in either direction.
            if (mechanitor == null || mechanitor.Dead) return;

            Hediff hediff = mechanitor.health.hediffSet.GetFirstHediffOfDef(Props.hediffDef);
            if (hediff != null)
            {
                Hediff_PMP_HelperAssist assistHediff = hediff as Hediff_PMP_HelperAssist;
                if (assistHediff != null)
                {
                    assistHediff.ChangeStacks(change);
                }
            }
            else
            {
                // With no hediff, a removal does nothing and an addition creates it with severity
                // equal to the change. Example: two mechs in the mode give severity 2, one
                // switching away leaves 1, and the other despawning brings it to 0, where
                // ChangeStacks removes it.
                if (change > 0)
                {
                    Hediff_PMP_HelperAssist newHediff =
                        (Hediff_PMP_HelperAssist)HediffMaker.MakeHediff(Props.hediffDef, mechanitor);
                    newHediff.Severity = change;
                    mechanitor.health.AddHediff(newHediff);
                }
            }
        }
    }
}
