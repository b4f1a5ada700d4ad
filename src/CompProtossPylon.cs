/*
 * Makes a pylon generate as much power as nearby buildings consume. CompProtossPylon sums the draw
 * of every building within its radius at spawn and every 60 ticks after. CompPowerPlant_Pylon, on
 * the same thing, reports that sum as its desired output whenever it is on a power net. The radius
 * ring is drawn for player pylons while a warp target is being chosen.
 */
using System.Linq;
using Verse;
using RimWorld;
using UnityEngine;

namespace ProtossMech;

/// <summary>
/// 一个附加在水晶塔上的组件，负责定义能量共享范围并根据范围内的总需求来设置动态功率输出。
/// </summary>
public class CompProperties_ProtossPylon : CompProperties
{
    public float radius; // 能量共享范围的半径

    public CompProperties_ProtossPylon()
    {
        this.compClass = typeof(CompProtossPylon);
    }
}

public class CompProtossPylon : ThingComp
{
    private CompProperties_ProtossPylon Props => (CompProperties_ProtossPylon)props;

    // 动态计算出的功率需求
    public float RequiredPower { get; private set; }

    /// <summary>
    /// 每 60 个 Tick (约1秒) 更新一次计算，以优化性能。
    /// </summary>
    public override void CompTick()
    {
        base.CompTick();
        if (parent.IsHashIntervalTick(60))
        {
            CalculateRequiredPower();
        }
    }

    public override void PostSpawnSetup(bool respawningAfterLoad)
    {
        base.PostSpawnSetup(respawningAfterLoad);
        CalculateRequiredPower();
    }

    /// <summary>
    /// 计算并缓存当前水晶塔覆盖范围内所有建筑的总功率消耗。
    /// </summary>
    private void CalculateRequiredPower()
    {
        if (!parent.Spawned)
        {
            RequiredPower = 0f;
            return;
        }

        float totalPower = 0f;
        // Distinct things are returned, so a multi-cell building inside the radius is counted
        // once. Buildings count by distance alone, whatever power net they are on.
        var thingsInRadius = GenRadial.RadialDistinctThingsAround(parent.Position, parent.Map, Props.radius, false)
            .OfType<Building>();

        foreach (Building building in thingsInRadius)
        {
            CompPowerTrader powerTrader = building.GetComp<CompPowerTrader>();
            // Producers, including this pylon's own generator, have non-negative output and are
            // skipped, so the pylon does not count itself. With consumers drawing 200 and 150 W
            // next to a 300 W generator, RequiredPower is 350.
            if (powerTrader is { PowerOutput: < 0f })
            {
                // 只累加消耗功率的建筑
                totalPower += -powerTrader.PowerOutput;
            }
        }

        RequiredPower = totalPower;
    }

    /// <summary>
    /// 绘制能量共享范围。
    /// </summary>
    public override void PostDraw()
    {
        base.PostDraw();

        // 如果玩家正在为传送门选择目标，并且这个水晶塔属于玩家，则显示范围
        if (WarpTargetingState.IsTargetingForWarp && parent.Faction == Faction.OfPlayer)
        {
            GenDraw.DrawRadiusRing(parent.Position, Props.radius, Color.cyan);
        }
    }
}

/// <summary>
/// 一个自定义的 CompPowerPlant，用于补充水晶塔范围内的功率需求。
/// </summary>
public class CompPowerPlant_Pylon : CompPowerPlant
{
    private CompProtossPylon _scanner;

    private CompProtossPylon Scanner
    {
        get
        {
            // 缓存范围组件的引用
            if (_scanner == null)
            {
                // A thing without CompProtossPylon leaves the cache null, so the lookup repeats on
                // each read.
                _scanner = this.parent.GetComp<CompProtossPylon>();
            }

            return _scanner;
        }
    }


    /// <summary>
    /// 这个属性被 RimWorld 调用来获取发电机当前理论上应该输出的功率。
    /// 我们在这里返回范围内计算出的总需求。
    /// </summary>
    protected override float DesiredPowerOutput
    {
        get
        {
            // 如果没有接入电网或没有范围组件，则不输出电力
            if (PowerNet == null || Scanner == null)
            {
                return 0f;
            }

            // 返回扫描器计算出的动态需求
            return Scanner.RequiredPower;
        }
    }
}
