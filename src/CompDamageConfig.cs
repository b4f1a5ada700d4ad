/*
 * Lets equipment set, through its comp properties, which DamageDef its verb deals. Verb_AntiArmor
 * reads ConfiguredDamage and falls back when it is null.
 */
using Verse;

namespace ProtossMech
{
    public class CompProperties_DamageConfig : CompProperties
    {
        public DamageDef damageDef;

        public CompProperties_DamageConfig()
        {
            compClass = typeof(CompDamageConfig);
        }
    }
    public class CompDamageConfig : ThingComp
    {
        public DamageDef ConfiguredDamage => Props.damageDef;
        public CompProperties_DamageConfig Props => (CompProperties_DamageConfig)props;
    }
}
