/*
 * Counts a thing down from its first spawn and then blows it up, or blows it up at once when it is
 * killed. The countdown starts in PostSpawnSetup, runs down in CompTick and ends in Detonate.
 * Detonate does the nova explosion, spawns a manager for a delayed half-damage follow-up when a
 * delay is set, and destroys the parent. While the countdown runs, the comp draws the blast radius
 * and shows a countdown gizmo that reads TicksRemaining and the props.
 */
using RimWorld;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace ProtossMech
{
    // 定时引爆组件
    public class CompTimedDetonator : ThingComp
    {
        private int ticksRemaining;
        /// <summary>
        /// Built on first request and not saved; it only reads this comp.
        /// </summary>
        private Gizmo_TimedDetonatorCountdown gizmo;
        private bool countdownStarted = false;

        // 获取配置属性
        public CompProperties_TimedDetonator Props => (CompProperties_TimedDetonator)props;

        public int TicksRemaining => ticksRemaining;

        public override void PostExposeData()
        {
            base.PostExposeData();
            // Saving the flag keeps a loaded detonator from restarting, and saving the ticks
            // resumes the countdown where it stopped.
            Scribe_Values.Look(ref countdownStarted, "countdownStarted");
            Scribe_Values.Look(ref ticksRemaining, "ticksRemaining");
        }

        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            foreach (var g in base.CompGetGizmosExtra())
                yield return g;

            // 倒计时开始后，显示倒计时
            if (countdownStarted)
            {
                if (gizmo == null)
                    gizmo = new Gizmo_TimedDetonatorCountdown(this);
                yield return gizmo;
            }
        }

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);

            // 不是从读档重生时，开始倒计时
            if (!respawningAfterLoad && !countdownStarted)
            {
                StartCountdown();
            }
        }

        // 每帧更新
        public override void CompTick()
        {
            base.CompTick();

            if (countdownStarted)
            {
                // With countdownTicks of 300 the thing explodes on the 300th tick after spawning;
                // a zero or negative value makes it explode on the first tick.
                ticksRemaining--;
                if (ticksRemaining <= 0)
                    Detonate();
            }
        }

        // 当物体被杀死时，引爆物体
        public override void Notify_Killed(Map prevMap, DamageInfo? dinfo = null)
        {
            base.Notify_Killed(prevMap, dinfo);
            // The dead thing may no longer report a map, so the map it died on is passed in.
            Detonate(prevMap);
        }

        public override void PostDraw()
        {
            base.PostDraw();
            // 仅在倒计时开始后绘制
            if (countdownStarted)
            {
                GenDraw.DrawRadiusRing(parent.Position, Props.explosionRadius, Color.yellow);
            }
        }

        // 开始倒计时
        private void StartCountdown()
        {
            countdownStarted = true;
            ticksRemaining = Props.countdownTicks;
        }

        // 引爆物体
        private void Detonate(Map map = null)
        {
            // 如果物体已经被销毁，则不执行引爆
            if (parent.Destroyed) return;
            // Once the first detonation has destroyed the parent, the Destroyed check makes any
            // later call do nothing. A map passed in wins over parent.Map, and with neither there
            // is nowhere to explode.
            var targetMap = map ?? parent.Map;
            if (targetMap == null) return;

            var position = parent.Position;
            NovaExplosionUtility.DoNovaExplosion(position, targetMap, Props.explosionRadius, Props.explosionDamageType, parent, Props.pawnDamageAmount, Props.buildingDamageAmount, Props.explosionDamageType.soundExplosion);

            // 设置了二次爆炸延迟时，生成二次爆炸管理器
            if (Props.secondaryExplosionDelayTicks > 0)
            {
                Thing manager = ThingMaker.MakeThing(ThingDef.Named("PMP_SecondaryExplosionManager"));
                CompSecondaryExplosion secondary = manager.TryGetComp<CompSecondaryExplosion>();
                if (secondary != null)
                {
                    // The follow-up uses the same radius and damage type at half the pawn and
                    // building damage.
                    secondary.Initialize(Props.secondaryExplosionDelayTicks, Props.explosionRadius, Props.explosionDamageType, Props.pawnDamageAmount / 2, Props.buildingDamageAmount / 2, parent);
                }
                // The saved position is used because the parent is destroyed right after. The
                // manager takes the parent's faction, which outlives the parent in a save.
                manager.SetFaction(parent.Faction);
                GenSpawn.Spawn(manager, position, targetMap);
            }
            parent.Destroy();
        }
    }
}
