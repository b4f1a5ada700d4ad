/*
 * Turns its parent into a delayed explosion. Initialize stores the delay, radius, damage type,
 * pawn and building damage, and the instigator, and these values are saved with the thing.
 * CompTick counts the delay down, then fires NovaExplosionUtility at the parent's cell and
 * destroys the parent.
 */
using Verse;
using RimWorld;
using UnityEngine;

namespace ProtossMech;

public class CompProperties_SecondaryExplosion : CompProperties
{
    public CompProperties_SecondaryExplosion()
    {
        compClass = typeof(CompSecondaryExplosion);
    }
}

public class CompSecondaryExplosion : ThingComp
{
    private int delayTicks;
    private float explosionRadius;
    private DamageDef damType;
    private int pawnDamageAmount;
    private int buildingDamageAmount;
    private Thing instigator;

    /// <summary>
    /// Must run before the parent's first tick, because an unset delay of 0 explodes on that tick.
    /// </summary>
    public void Initialize(int delayTicks, float explosionRadius, DamageDef damType, int pawnDamageAmount, int buildingDamageAmount, Thing instigator)
    {
        this.delayTicks = delayTicks;
        this.explosionRadius = explosionRadius;
        this.damType = damType;
        this.pawnDamageAmount = pawnDamageAmount;
        this.buildingDamageAmount = buildingDamageAmount;
        this.instigator = instigator;
    }

    public override void PostExposeData()
    {
        base.PostExposeData();
        Scribe_Values.Look(ref delayTicks, "delayTicks", 0);
        Scribe_Values.Look(ref explosionRadius, "explosionRadius", 0f);
        Scribe_Defs.Look(ref damType, "damType");
        Scribe_Values.Look(ref pawnDamageAmount, "pawnDamageAmount", 0);
        Scribe_Values.Look(ref buildingDamageAmount, "buildingDamageAmount", 0);
        // Saved as a reference; the instigator is destroyed right after spawning this, so after a
        // load it is null and the parent, which carries its faction, stands in for it.
        Scribe_References.Look(ref instigator, "instigator");
    }

    public override void CompTick()
    {
        base.CompTick();

        // A delay of 30 explodes on the 30th tick, and 0 or less explodes on the first. The stored
        // radius is doubled for the blast, so 3.9 gives 7.8.
        delayTicks--;
        if (delayTicks <= 0)
        {
            // 在这里执行爆炸逻辑
            NovaExplosionUtility.DoNovaExplosion(
                parent.Position,
                parent.Map,
                2.0f * explosionRadius,
                damType,
                instigator ?? parent,
                pawnDamageAmount,
                buildingDamageAmount,
                damType.soundExplosion
            );
            // 爆炸完成后销毁自己
            parent.Destroy();
        }
    }
}
