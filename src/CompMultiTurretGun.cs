/*
 * Gives a pawn several independent turret guns, each described in XML by a weapon def, a render
 * node and a warmup time. CompMultiTurretGun builds one TurretUnit per entry when the pawn is
 * made. Each tick it picks one target, a player-forced one first, otherwise a shared auto target
 * found through AttackTargetFinder with this comp as the searcher. Every unit then goes through
 * warmup, firing and cooldown against that target. Each unit's aim angle is kept in curRotation,
 * which the render node worker adds to the body rotation when it draws that unit's gun graphic.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using RimWorld;
using Verse.AI;

namespace ProtossMech;

// 每个炮塔的数据结构
public class TurretProperties
{
    // 在 XML 中定义单个炮塔的图形节点
    public PawnRenderNodeProperties renderNodeProperties;

    /// <summary>
    /// This def also identifies the entry later. Units look up their warmup and render props by the
    /// first entry whose turretDef matches their gun's def, so entries sharing a def use the first
    /// entry's values.
    /// </summary>
    public ThingDef turretDef; // 炮塔武器ThingDef
    /// <summary>
    /// Given in seconds. It is used per unit in place of the weapon's own warmup, which is zeroed
    /// on the unit's copy of the verb properties.
    /// </summary>
    public float warmupTime = 0f; // 该炮塔的预热时间，默认为0秒
}

public class CompProperties_MultiTurretGun : CompProperties
{
    public List<TurretProperties> turrets;

    public CompProperties_MultiTurretGun()
    {
        compClass = typeof(CompMultiTurretGun);
    }
}

// 新的渲染节点类，用于存储每个炮塔的渲染信息
public class PawnRenderNode_MultiTurretGun : PawnRenderNode
{
    /// <summary>
    /// Set right after construction in CompRenderNodes. The worker falls back to default behaviour
    /// while it is null.
    /// </summary>
    public CompMultiTurretGun.TurretUnit turret;

    public PawnRenderNode_MultiTurretGun(Pawn pawn, PawnRenderNodeProperties props, PawnRenderTree tree) :
        base(pawn, props, tree)
    {
    }
}

// 新的渲染节点工作器，用于绘制每个炮塔及其旋转
public class PawnRenderNodeWorker_MultiTurretGun : PawnRenderNodeWorker
{
    protected override Graphic GetGraphic(PawnRenderNode node, PawnDrawParms parms)
    {
        // 获取对应的炮塔单元
        if (node is PawnRenderNode_MultiTurretGun specificNode && specificNode.turret?.gun is not null)
        {
            return specificNode.turret.gun.Graphic;
        }

        return base.GetGraphic(node, parms);
    }

    public override Quaternion RotationFor(PawnRenderNode node, PawnDrawParms parms)
    {
        // 获取对应的炮塔单元
        if (node is PawnRenderNode_MultiTurretGun specificNode && specificNode.turret is not null)
        {
            // 获取身体的旋转
            var bodyRot = base.RotationFor(node, parms);

            // 在身体旋转的基础上，再应用炮台自己的旋转
            // 将炮台的 curRotation (在 CompTick 里每Tick都在更新) 叠加到身体的Y轴（垂直轴）旋转上
            float finalRotationAngle = bodyRot.eulerAngles.y + specificNode.turret.curRotation;
            // For example, a body yaw of 90 degrees and a curRotation of 45 turn the gun to 135
            // degrees about the vertical axis. Any body pitch or roll is dropped.
            return Quaternion.AngleAxis(finalRotationAngle, Vector3.up);
        }

        return base.RotationFor(node, parms);
    }
}


public class CompMultiTurretGun : ThingComp, IAttackTargetSearcher
{
    // 内部类来存储每个炮台的状态
    public class TurretUnit : IExposable
    {
        // --- 这些字段保存在存档中 ---
        public Thing gun;
        /// <summary>
        /// Ticks left before a fire attempt. It counts down only while above zero and while the
        /// verb is not bursting.
        /// </summary>
        public int warmupTicksLeft;
        public int cooldownTicksLeft;

        // --- 运行时数据，会在加载时通过PostExposeData重建 ---
        public Verb verb;
        /// <summary>
        /// Degrees from AngleFlat of the direction toward the target. It is not saved, so it reads
        /// 0 after loading until a target is seen.
        /// </summary>
        public float curRotation;
        public PawnRenderNodeProperties renderProps;

        // 默认构造函数 (SaveableFromNothing 要求)
        public TurretUnit()
        {
        }

        // 用于在游戏初始化时创建的构造函数
        public TurretUnit(ThingDef def, PawnRenderNodeProperties props, Thing caster)
        {
            // The gun is a standalone thing that is not equipped by the pawn. Its CompEquippable
            // only supplies the verb.
            gun = ThingMaker.MakeThing(def);
            renderProps = props;

            // 手动获取第一个 Verb 并配置
            var gunCompEquippable = gun.TryGetComp<CompEquippable>();
            if (gunCompEquippable is null)
            {
                // A gun def without CompEquippable leaves verb null. The unit is still kept and
                // drawn, but CompTick skips it.
                return;
            }

            verb = gunCompEquippable.PrimaryVerb;
            if (verb is not null)
            {
                verb.caster = caster; // 设置施法者为装配该武器的 Pawn
            }
        }

        public void ExposeData()
        {
            // 只保存必要的状态数据，其他运行时数据在加载后重建
            Scribe_Deep.Look(ref gun, "gun");
            Scribe_Values.Look(ref warmupTicksLeft, "warmupTicksLeft");
            Scribe_Values.Look(ref cooldownTicksLeft, "cooldownTicksLeft");
        }
    }

    // --- CompMultiTurretGun 的成员 ---
    private List<TurretUnit> turretUnits = new List<TurretUnit>();
    private LocalTargetInfo forcedTarget = LocalTargetInfo.Invalid;
    private LocalTargetInfo sharedAutoTarget = LocalTargetInfo.Invalid;

    // --- 属性实现 ---
    private Pawn ParentPawn => parent as Pawn;
    public CompProperties_MultiTurretGun Props => (CompProperties_MultiTurretGun)props;
    public Thing Thing => parent;
    /// <summary>
    /// Reports the first unit that has a verb, because IAttackTargetSearcher exposes a single verb.
    /// </summary>
    public Verb CurrentEffectiveVerb => turretUnits.FirstOrDefault(u => u.verb != null)?.verb;
    public LocalTargetInfo LastAttackedTarget => sharedAutoTarget.IsValid ? sharedAutoTarget : forcedTarget;
    public int LastAttackTargetTick => Find.TickManager.TicksGame;


    public override void PostPostMake()
    {
        base.PostPostMake();
        // Runs when the thing is first created. Loaded pawns get their units from the save
        // instead.
        InitializeTurrets();
    }

    private void InitializeTurrets()
    {
        turretUnits.Clear();
        if (Props.turrets.NullOrEmpty()) return;

        foreach (var turretProps in Props.turrets)
        {
            var unit = new TurretUnit(turretProps.turretDef, turretProps.renderNodeProperties, parent);
            if (unit.verb is not null)
            {
                // 将武器自身的预热时间清零，预热由炮塔单元按TurretProperties中的值处理
                // The verb gets its own copy of the weapon's verb properties, so the shared def
                // keeps its warmup for every other user of the weapon.
                unit.verb.verbProps = Gen.MemberwiseClone(unit.verb.verbProps);
                unit.verb.verbProps.warmupTime = 0f;
            }

            turretUnits.Add(unit);
        }
    }

    public override void CompTick()
    {
        base.CompTick();

        if (ParentPawn is null || ParentPawn.Dead || !ParentPawn.Spawned) return;

        LocalTargetInfo target = UpdateAndGetTarget();

        foreach (var unit in turretUnits)
        {
            if (unit.verb is null)
            {
                continue;
            }

            unit.verb.VerbTick();

            // While the verb bursts, the unit's countdowns and aim pause. Cooldown is set when the
            // cast starts, so it actually runs down only after the burst ends.
            if (unit.verb.state == VerbState.Bursting) continue;

            if (unit.warmupTicksLeft > 0)
            {
                unit.warmupTicksLeft--;
                if (unit.warmupTicksLeft == 0)
                {
                    // If the target was lost or became unhittable during warmup, no shot is fired.
                    // The unit then returns to idle with no cooldown.
                    if (target.IsValid && unit.verb.CanHitTarget(target))
                    {
                        unit.verb.TryStartCastOn(target, false, true, false, true);
                        // For example, a defaultCooldownTime of 2 seconds gives 120 ticks before
                        // the unit may warm up again.
                        unit.cooldownTicksLeft = unit.verb.verbProps.defaultCooldownTime.SecondsToTicks();
                    }
                }
            }
            else if (unit.cooldownTicksLeft > 0)
            {
                unit.cooldownTicksLeft--;
            }
            else
            {
                // Idle branch: a unit starts warming up only when the shared target is valid and
                // this unit's verb can hit it.
                if (target.IsValid && unit.verb.CanHitTarget(target))
                {
                    // 从 Props.turrets 中找到当前单元对应的 TurretProperties
                    var turretProps = Props.turrets.FirstOrDefault(p => p.turretDef == unit.gun.def);
                    if (turretProps is not null)
                    {
                        // For example, a warmupTime of 1.5 seconds becomes 90 ticks at 60 ticks
                        // per second; a warmup of 0 still takes one tick, so the unit fires.
                        unit.warmupTicksLeft = Mathf.Max(1, turretProps.warmupTime.SecondsToTicks());
                    }
                }
            }

            if (target.IsValid)
            {
                // Aim follows the target cell from the pawn's draw position, even during warmup or
                // cooldown.
                unit.curRotation = (target.Cell.ToVector3Shifted() - parent.DrawPos).AngleFlat();
            }
        }
    }

    private LocalTargetInfo UpdateAndGetTarget()
    {
        // A forced target overrides auto targeting and has no range check. It is kept until it is
        // destroyed, dies, or is cancelled.
        if (forcedTarget.IsValid)
        {
            if (forcedTarget.ThingDestroyed || (forcedTarget.Thing is Pawn { Dead: true }))
            {
                forcedTarget = LocalTargetInfo.Invalid;
            }

            // After clearing, this returns Invalid, so no unit fires this tick and auto targeting
            // resumes on the next tick.
            return forcedTarget;
        }

        if (sharedAutoTarget.IsValid)
        {
            var autoTargetPawn = sharedAutoTarget.Thing as Pawn;
            // The auto target is dropped once it leaves the range of every unit with a verb. With
            // no verbs at all, it is always dropped.
            bool targetInRange =
                turretUnits.Any(unit => unit.verb is not null && parent.Position.DistanceTo(sharedAutoTarget.Cell) <= unit.verb.verbProps.range);
            if (sharedAutoTarget.ThingDestroyed || (autoTargetPawn is { Dead: true }) || !targetInRange)
            {
                sharedAutoTarget = LocalTargetInfo.Invalid;
            }
        }

        // A search happens at most once per 60 ticks, on a tick offset by the parent's hash, so
        // different pawns scan on different ticks.
        if (!sharedAutoTarget.IsValid && parent.IsHashIntervalTick(60))
        {
            // maxRange is the largest verb range. Turrets of 20 and 30 cells give 30, so a shorter
            // gun can share a target it cannot reach and will not start on it.
            float maxRange = 0f;
            foreach (var unit in turretUnits)
            {
                if (unit.verb is not null && unit.verb.verbProps.range > maxRange)
                {
                    maxRange = unit.verb.verbProps.range;
                }
            }

            // This comp is the searcher, so the finder works from its Thing and
            // CurrentEffectiveVerb, with a minimum distance of 0.
            IAttackTarget bestTarget =
                AttackTargetFinder.BestShootTargetFromCurrentPosition(this, TargetScanFlags.NeedThreat | TargetScanFlags.NeedAutoTargetable, null, 0f, maxRange);
            sharedAutoTarget = bestTarget is Thing thingTarget ? new LocalTargetInfo(thingTarget) : LocalTargetInfo.Invalid;
        }

        return sharedAutoTarget;
    }

    public override List<PawnRenderNode> CompRenderNodes()
    {
        if (turretUnits.NullOrEmpty())
        {
            return base.CompRenderNodes();
        }

        List<PawnRenderNode> nodes = [];

        foreach (var unit in turretUnits)
        {
            // 确保每个炮塔的渲染属性都存在
            if (unit.renderProps is not null)
            {
                // 创建 PawnRenderNode_MultiTurretGun 实例
                var node = new PawnRenderNode_MultiTurretGun(ParentPawn, unit.renderProps,
                    ParentPawn.Drawer.renderer.renderTree)
                {
                    turret = unit
                };
                nodes.Add(node);
            }
        }

        // Units without renderProps get no node and are not drawn. If none have them, this list is
        // returned empty rather than the base result.
        return nodes;
    }

    public override IEnumerable<Gizmo> CompGetGizmosExtra()
    {
        // 强制攻击 Gizmo
        var forceAttackCommand = new Command_Target
        {
            defaultLabel = "ProtossMech_Gizmo_ForceAttack_Label".Translate(),
            defaultDesc = "ProtossMech_Gizmo_ForceAttack_Desc".Translate(),
            icon = TexCommand.Attack,
            targetingParams = TargetingParameters.ForAttackAny(),
            action = (LocalTargetInfo target) =>
            {
                // Choosing a forced target clears the auto target, so the forced one takes over on
                // the next tick.
                forcedTarget = target;
                sharedAutoTarget = LocalTargetInfo.Invalid;
            }
        };
        yield return forceAttackCommand;

        // 取消强制攻击 Gizmo
        if (forcedTarget.IsValid)
        {
            // The cancel button appears only while a forced target is set.
            var cancelForceAttack = new Command_Action
            {
                defaultLabel = "ProtossMech_Gizmo_CancelForceAttack_Label".Translate(),
                defaultDesc = "ProtossMech_Gizmo_CancelForceAttack_Desc".Translate(),
                icon = TexCommand.CannotShoot,
                action = delegate { forcedTarget = LocalTargetInfo.Invalid; }
            };
            yield return cancelForceAttack;
        }
    }

    public override void PostExposeData()
    {
        base.PostExposeData();

        // 保存和加载 turretUnits
        Scribe_Collections.Look(ref turretUnits, "turretUnits", LookMode.Deep);

        // 保存和加载目标
        Scribe_TargetInfo.Look(ref forcedTarget, "forcedTarget");
        Scribe_TargetInfo.Look(ref sharedAutoTarget, "sharedAutoTarget");

        // 重建运行时数据
        if (Scribe.mode != LoadSaveMode.PostLoadInit)
        {
            // Rebuilding waits for PostLoadInit, when the deep-loaded guns and their comps exist.
            return;
        }

        if (turretUnits.NullOrEmpty())
        {
            return;
        }

        foreach (var unit in turretUnits)
        {
            // 重新获取 Verb 并设置施法者
            var gunCompEquippable = unit.gun.TryGetComp<CompEquippable>();
            if (gunCompEquippable is not null)
            {
                unit.verb = gunCompEquippable.PrimaryVerb;
                if (unit.verb is not null)
                {
                    unit.verb.caster = parent; // 设置施法者为炮塔所在的 Pawn
                    // Warmup is zeroed again on a copy for the rebuilt verb so the unit countdown
                    // stays the only delay.
                    unit.verb.verbProps = Gen.MemberwiseClone(unit.verb.verbProps);
                    unit.verb.verbProps.warmupTime = 0f;
                }
            }

            // 重新查找 renderProps
            unit.renderProps =
                Props.turrets.FirstOrDefault(p => p.turretDef == unit.gun.def)?.renderNodeProperties;
        }
    }
}
