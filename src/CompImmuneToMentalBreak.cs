/*
 * Rewards a pawn when Notify_MentalBreakResisted is called on its comp. A living pawn receives the
 * configured virtue hediff and a positive-event message, plus floating text if it is spawned. With
 * no virtueHediff set, the call does nothing.
 */
using Verse;
using RimWorld;

namespace ProtossMech;

public class CompProperties_ImmuneToMentalBreak : CompProperties
{
    public HediffDef virtueHediff; // 用于存储要赋予的“美德”Hediff

    public CompProperties_ImmuneToMentalBreak()
    {
        this.compClass = typeof(CompImmuneToMentalBreak);
    }
}

public class CompImmuneToMentalBreak : ThingComp
{
    public new CompProperties_ImmuneToMentalBreak Props => (CompProperties_ImmuneToMentalBreak)this.props;

    public void Notify_MentalBreakResisted()
    {
        if (parent is not Pawn pawn || pawn.Dead)
        {
            return;
        }

        if (Props.virtueHediff != null)
        {
            // 赋予一个永久的“美德”Hediff作为奖励
            pawn.health.AddHediff(Props.virtueHediff);
            Messages.Message("ProtossMech.Message.MentalBreakResisted".Translate(pawn.Named("PAWN"), Props.virtueHediff.label), pawn, MessageTypeDefOf.PositiveEvent, historical: true);
            // Floating text needs a map, so unspawned pawns get only the message.
            if (pawn.Spawned)
            {
                MoteMaker.ThrowText(pawn.DrawPos, pawn.Map, "ProtossMech.Fleck.Resisted".Translate(), 1.2f);
            }
        }
    }
}
