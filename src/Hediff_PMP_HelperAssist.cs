/*
 * A hediff whose severity serves as a stack count that callers raise or lower.
 */
using Verse;
using RimWorld;

namespace ProtossMech
{
    /// <summary>
    /// Hediff子类，增加了修改层数(ChangeStacks)的行为。
    /// </summary>
    public class Hediff_PMP_HelperAssist : Hediff
    {
        public void ChangeStacks(int amount)
        {
            // 修改 severity
            this.Severity = this.Severity + amount;
            // Example: severity 1 changed by -1 reaches 0, and the hediff removes itself from its
            // pawn.
            if (this.Severity <= 0f)
            {
                // 当层数归零或小于零时，将自身移除
                this.pawn.health.RemoveHediff(this);
            }
        }
    }
}
