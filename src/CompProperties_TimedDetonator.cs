/*
 * Settings for CompTimedDetonator. Defaults are a 600-tick countdown, radius 3.9, 50 pawn damage,
 * 120 building damage and no secondary delay.
 */
using Verse;
using RimWorld;

namespace ProtossMech;

// 属性类
public class CompProperties_TimedDetonator : CompProperties
{
    public DamageDef explosionDamageType;
    public int countdownTicks = 600;
    public float explosionRadius = 3.9f;
    public int pawnDamageAmount = 50;
    public int buildingDamageAmount = 120;

    public int secondaryExplosionDelayTicks = 0; // 控制次生爆炸的延迟

    public CompProperties_TimedDetonator()
    {
        compClass = typeof(CompTimedDetonator);
    }
}
