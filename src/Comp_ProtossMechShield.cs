/*
 * Gives a pawn an energy shield that absorbs incoming damage. Through IsHediffAllowed it also
 * decides which hediffs the Patch_Shield_BlockHediff prefix lets through while energy is above
 * zero. CompTick recharges once ticksSinceDamage passes the configured delay, and
 * PostPreApplyDamage either drains the shield or calls Break. AbsorbEffect records the hit angle
 * and tick, which DrawShield reads to jolt the bubble for a few frames. Energy and the recharge
 * timer are saved with the pawn, while ProtossMechSetting holds the user's hediff filter and the
 * overheat toggle.
 */
using System;
using System.Collections.Generic;
using LudeonTK;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using Verse.Sound;
using HarmonyLib;
using System.Security.Policy;
using Verse.Noise;

namespace ProtossMech
{
    // 机娘护盾组件
    [StaticConstructorOnStartup]
    public class ProtossMechShield : ThingComp
    {
        
        /// <summary>
        /// Current charge, kept between 0 and EnergyMax by the clamp in CompTick and by subtracting
        /// only when the hit fits; Break sets it to 0.
        /// </summary>
        private float energy;

        /// <summary>
        /// Ticks since the last absorbed hit. It is reset only when energy was above zero at hit
        /// time, so hits on an empty shield do not delay recharge.
        /// </summary>
        private int ticksSinceDamage = 0;

        public Pawn PawnOwner => parent as Pawn;

        public float Energy => energy;

        public float EnergyMax => Props.energyMax;

        public CompProperties_ProtossMechShield Props => (CompProperties_ProtossMechShield)props;
        private static readonly Material BubbleMat = MaterialPool.MatFrom("Other/ShieldBubble", ShaderDatabase.Transparent);
        public override void CompTick()
        {
            base.CompTick();
            // A dead or missing owner drains the shield, which also stops drawing and the hediff
            // block at once.
            if (PawnOwner == null || PawnOwner.Dead)
            {
                energy = 0f;
            }
            else
            {
                ticksSinceDamage++;
                // Example: with ticksToBeginRecharge 60, energyGainPerTick 0.1 and energyMax 1,
                // refilling starts on the 61st tick after a hit and takes 10 ticks from empty.
                if (energy < EnergyMax && ticksSinceDamage > Props.ticksToBeginRecharge)
                {
                    energy += Props.energyGainPerTick;
                    if (energy > EnergyMax) energy = EnergyMax;

                }

            }
        }

        public override void PostPreApplyDamage(ref DamageInfo dinfo, out bool absorbed)
        {
            absorbed = false;

            if (PawnOwner == null || PawnOwner.Dead) return;

            // Damage that does not harm health passes the shield, except EMP, which breaks it below.
            if (!dinfo.Def.harmsHealth && dinfo.Def != DamageDefOf.EMP)
            {
                return;
            }


            // EMP empties the shield and counts as absorbed whatever its amount, even when energy
            // is already zero.
            if (dinfo.Def == DamageDefOf.EMP)
            {
                Break();
                absorbed = true;
                return;
            }


            // Hardened shields cap each hit at 10, so a 25-damage hit costs 10. The cap is written
            // into dinfo itself, so it also applies when the shield is empty and the damage goes
            // through to the pawn.
            if (Props.HardenedShields && dinfo.Amount > 10f)
            {
                dinfo.SetAmount(10f);
            }
            if (energy <= 0f) return;



            ticksSinceDamage = 0;

            // 处理护盾能量
            if (energy < dinfo.Amount)
            {
                Break();
            }
            else
            {
                energy -= dinfo.Amount;
            }

            AbsorbEffect(dinfo);
            absorbed = true;

        }

        // 破盾效果

        private void Break()
        {
            if (PawnOwner?.Spawned == true)
            {
                // Bubble size scales with the energy left; at half energy it is midway between
                // minDrawSize and maxDrawSize. Energy is zeroed only after the effects, so the
                // burst uses the pre-break size.
                float size = Mathf.Lerp(Props.minDrawSize, Props.maxDrawSize, energy / EnergyMax);

                // 护盾越大，破碎特效越大
                EffecterDefOf.Shield_Break.SpawnAttached(parent, parent.MapHeld, size);

                FleckMaker.Static(PawnOwner.TrueCenter(), PawnOwner.Map, FleckDefOf.ExplosionFlash, 12f);

                for (int i = 0; i < 6; i++)
                {
                    Vector3 loc = PawnOwner.TrueCenter() + Vector3Utility.HorizontalVectorFromAngle(Rand.Range(0f, 360f)) * Rand.Range(0.3f, 0.6f);
                    FleckMaker.ThrowDustPuff(loc, PawnOwner.Map, Rand.Range(0.8f, 1.2f));
                }
            }
            energy = 0f;
        }

        /// <summary>
        /// Hit direction and game tick of the last absorbed hit, read by DrawShield; -9999 keeps
        /// the jolt off until a first hit.
        /// </summary>
        private Vector3 impactAngleVect = Vector3.zero;
        private int lastAbsorbDamageTick = -9999;

        private void AbsorbEffect(DamageInfo dinfo)
        {
            if (PawnOwner?.Map != null)
            {
                SoundDefOf.EnergyShield_AbsorbDamage.PlayOneShot(new TargetInfo(PawnOwner.Position, PawnOwner.Map));
                FleckMaker.Static(PawnOwner.Position, PawnOwner.Map, FleckDefOf.ExplosionFlash, 1.2f);
                impactAngleVect = Vector3Utility.HorizontalVectorFromAngle(dinfo.Angle);
                lastAbsorbDamageTick = Find.TickManager.TicksGame;
            }
        }

        public override void PostDraw()
        {
            base.PostDraw();
            DrawShield();
        }

        private void DrawShield()
        {
            if (PawnOwner == null || energy <= 0f) return;

            float drawSize = Mathf.Lerp(Props.minDrawSize, Props.maxDrawSize, energy / EnergyMax);
            Vector3 pos = PawnOwner.Drawer.DrawPos;
            pos.y = AltitudeLayer.MoteOverhead.AltitudeFor();

            // 受击闪烁效果
            int ticksGame = Find.TickManager.TicksGame;
            int ticksSinceAbsorb = ticksGame - lastAbsorbDamageTick;

            // For 8 ticks after a hit, the bubble is pushed along the hit direction and shrunk.
            // Three ticks after, the distortion is (8-3)/8*0.05 = 0.03125.
            if (ticksSinceAbsorb < 8)
            {
                float distortion = (8 - ticksSinceAbsorb) / 8f * 0.05f;
                pos += impactAngleVect * distortion;
                drawSize -= distortion;
            }

            // A new random rotation on each draw makes the bubble texture shimmer in place.
            float shieldRotation = Rand.Range(0, 360f);
            Vector3 scale = new Vector3(drawSize, 1f, drawSize);

            Matrix4x4 matrix = default;
            matrix.SetTRS(pos, Quaternion.AngleAxis(shieldRotation, Vector3.up), scale);
            Graphics.DrawMesh(MeshPool.plane10, matrix, BubbleMat, 0);
        }

        public override void Initialize(CompProperties props)
        {
            base.Initialize(props);
            // 初始化时加满
            if (energy <= 0f)
            {
                energy = Props.energyMax;
            }
        }

        /// <summary>
        /// Only dictionary entries set to true pass. A hediff with no entry passes when it is on the
        /// default whitelist, as the filter window shows it; any other is blocked while the shield
        /// has energy.
        /// </summary>
        public bool IsHediffAllowed(HediffDef def)
        {
            if (def == null) return true; // 默认不拦截

            // 先查字典,存在则返回配置值
            if (ProtossMechMain.Settings.hediffAllowDict.TryGetValue(def.defName, out bool isAllowed))
            {
                return isAllowed;
            }

            return ProtossMechMain.DefaultAllowedHediffs.Contains(def.defName);
        }

        public void RestoreShield()
        {
            energy = EnergyMax;

            if (PawnOwner != null && PawnOwner.Spawned)
            {
                // 满盾回充时的护盾回弹效果
                SoundDefOf.EnergyShield_Reset.PlayOneShot(new TargetInfo(PawnOwner.Position, PawnOwner.Map));
                FleckMaker.Static(PawnOwner.TrueCenter(), PawnOwner.Map, FleckDefOf.ExplosionFlash, 1.5f);
            }
        }

        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            // The status gizmo appears only for a player-faction pawn that is the single selected
            // thing.
            if (PawnOwner != null && PawnOwner.Faction == Faction.OfPlayer && Find.Selector.SingleSelectedThing == PawnOwner)
            {
                yield return new Gizmo_ProtossMechShieldStatus
                {
                    shield = this
                };
            }
        }

        // 存储护盾
        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Values.Look(ref energy, "energy");
            Scribe_Values.Look(ref ticksSinceDamage, "ticksSinceDamage");
        }
    }

    public class ProtossMechSetting : ModSettings
    {
        public bool enableOverheat = false; // 赋值禁用终极过热
        public Dictionary<string, bool> hediffAllowDict = new Dictionary<string, bool>(); // 伤害过滤字典 - 初始化以保证设置界面后续有效性

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref enableOverheat, "EnableOverheat", false);
            // Keys are hediff defNames and values are the user's allow choice; they are saved as
            // plain values.
            Scribe_Collections.Look(ref hediffAllowDict, "hediffAllowDict", LookMode.Value, LookMode.Value);
            // A settings file without the filter loads it as null; it starts empty instead.
            hediffAllowDict ??= new Dictionary<string, bool>();
        }
    }
}
