/*
 * Links CompFollowPawn to defs. It has no settings of its own.
 */
using Verse;

namespace ProtossMech;

public class CompProperties_FollowPawn : CompProperties
{
    public CompProperties_FollowPawn()
    {
        compClass = typeof(CompFollowPawn);
     }
}
