/*
 * Applies a radius blast around a cell. Each distinct thing in range that does not share the
 * instigator's faction is collected. Pawns then take pawnDamageAmount, artificial buildings and
 * mineable rock take buildingDamageAmount, and everything else is skipped. Sound, a flash, smoke,
 * sparks and a heat glow follow, sized by radius.
 */
using RimWorld;
using Verse;
using Verse.Sound;
using LudeonTK;
using UnityEngine;
using System.Collections.Generic;

namespace ProtossMech
{
    /// <summary>
    /// 工具类：负责通用的爆炸逻辑，避免代码重复
    /// </summary>
    public static class NovaExplosionUtility
    {
        public static void DoNovaExplosion(
            IntVec3 center,
            Map map,
            float radius,
            DamageDef damType,
            Thing instigator,
            int pawnDamageAmount,
            int buildingDamageAmount,
            SoundDef explosionSound = null)
        {
            if (map == null) return;

            // 一次性获取范围内所有物体，然后在内存中分类，比多次循环效率高
            var surroundingThings = GenRadial.RadialDistinctThingsAround(center, map, radius, true);
            // All targets are gathered into a list before any damage is dealt, so things destroyed
            // by the blast do not alter the sequence being walked.
            List<Thing> toHit = new List<Thing>();
            foreach (var t in surroundingThings)
            {
                // 跳过与施放者同阵营的物体
                if (t.Faction != null && instigator != null && instigator.Faction != null && t.Faction == instigator.Faction)
                    continue;
                toHit.Add(t);
            }
            foreach (var t in toHit)
            {
                DamageInfo dinfo;

                if (t is Pawn)
                {
                    // 伤害生物
                    dinfo = new DamageInfo(damType, pawnDamageAmount, -1f, -1f, instigator);
                }
                else if (t.def.IsBuildingArtificial || t.def.mineable)
                {
                    // 伤害建筑或矿石
                    dinfo = new DamageInfo(damType, buildingDamageAmount, -1f, -1f, instigator);
                }
                else
                {
                    continue; // 忽略植物、尸体、物品等
                }

                t.TakeDamage(dinfo);
            }

            // --- 视觉与听觉特效 ---
            // --- 声音和闪光 ---
            if (explosionSound != null)
            {
                explosionSound.PlayOneShot(new TargetInfo(center, map));
            }

            // The flash scale is four times the radius and the glow 1.5 times, so radius 3 gives a
            // 12 flash and a 4.5 glow.
            FleckMaker.Static(center, map, FleckDefOf.ExplosionFlash, radius * 4f);
            // 烟雾
            for (int i = 0; i < 4; i++)
            {
                // Smoke lands within 70% of the radius and sparks within 80%.
                FleckMaker.ThrowSmoke(
                    center.ToVector3Shifted() + Gen.RandomHorizontalVector(radius * 0.7f),
                    map, 1.5f);
            }
            // 星火
            for (int i = 0; i < 15; i++)
            {
                Vector3 sparkPos = center.ToVector3Shifted() + Gen.RandomHorizontalVector(radius * 0.8f);
                FleckMaker.ThrowMicroSparks(sparkPos, map);
            }
            FleckMaker.Static(center, map, FleckDefOf.HeatGlow, radius * 1.5f);
        }
    }
}
