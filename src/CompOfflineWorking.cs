/*
 * Marker comp: it holds no data and no behaviour, and its only effect is being present on a thing.
 */
using Verse;

namespace ProtossMech;

// 属性类
public class CompProperties_OfflineWorking : CompProperties
{
    public CompProperties_OfflineWorking()
    {
        compClass = typeof(CompOfflineWorking);
    }
}

// 组件类
public class CompOfflineWorking : ThingComp
{
}
