// Stand-in for the host game's interface: nothing is drawn. Widgets keep each label with its
// screen rect so a run can print what a window showed, and they honour a simulated click
// (UnityEngine.Event.current set to a MouseDown at a screen position).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public enum GameFont { Tiny, Small, Medium }

    public static class Text
    {
        public static GameFont Font = GameFont.Small;
        public static TextAnchor Anchor = TextAnchor.UpperLeft;
    }

    public static class Widgets
    {
        /// <summary>What the current frame showed: text and its screen rect.</summary>
        public static readonly List<(string text, Rect rect)> drawn = new List<(string, Rect)>();
        private static readonly Stack<Vector2> groups = new Stack<Vector2>();
        private static readonly Stack<Rect> clips = new Stack<Rect>();
        private static Vector2 offset;

        public static Rect ToScreen(Rect r) => new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height);

        public static void BeginGroup(Rect r)
        {
            groups.Push(offset);
            offset = new Vector2(offset.x + r.x, offset.y + r.y);
        }

        public static void EndGroup() => offset = groups.Pop();

        /// <summary>True once when the pending click falls in the rect (and inside any scroll view).</summary>
        public static bool ButtonInvisible(Rect rect)
        {
            Event e = Event.current;
            if (e == null || e.type != EventType.MouseDown) return false;
            if (!ToScreen(rect).Contains(e.mousePosition) || clips.Any(c => !c.Contains(e.mousePosition))) return false;
            e.Use();
            return true;
        }

        public static void Label(Rect rect, string label) => drawn.Add((label, ToScreen(rect)));

        public static bool ButtonText(Rect rect, string label)
        {
            Label(rect, label);
            return ButtonInvisible(rect);
        }

        public static void CheckboxLabeled(Rect rect, string label, ref bool checkOn)
        {
            if (ButtonInvisible(rect)) checkOn = !checkOn;
            Label(rect, label + (checkOn ? " [X]" : " [ ]"));
        }

        public static void FillableBar(Rect rect, float fillPercent, Texture2D fillTex, Texture2D bgTex = null, bool doBorder = false) =>
            Label(rect, $"[bar {fillPercent:0.00}]");

        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect)
        {
            clips.Push(ToScreen(outRect));
            BeginGroup(new Rect(outRect.x - scrollPosition.x, outRect.y - scrollPosition.y, viewRect.width, viewRect.height));
        }

        public static void EndScrollView()
        {
            EndGroup();
            clips.Pop();
        }

        public static void DrawWindowBackground(Rect rect) { }
        public static void DrawBoxSolid(Rect rect, Color color) { }
        public static void ThingIcon(Rect rect, Thing thing) { }
    }

    public class Listing_Standard
    {
        private Rect listingRect;
        private float curY;
        public float verticalSpacing = 2f;

        public float CurHeight => curY;

        public void Begin(Rect rect)
        {
            listingRect = rect;
            curY = 0f;
            Widgets.BeginGroup(rect);
        }

        public void End() => Widgets.EndGroup();

        public Rect GetRect(float height)
        {
            var r = new Rect(0f, curY, listingRect.width, height);
            curY += height + verticalSpacing;
            return r;
        }

        public void GapLine(float gapHeight = 12f) => curY += gapHeight;

        public bool ButtonTextLabeled(string label, string buttonLabel)
        {
            Rect r = GetRect(30f);
            Widgets.Label(new Rect(r.x, r.y, r.width / 2f, r.height), label);
            return Widgets.ButtonText(new Rect(r.x + r.width / 2f, r.y, r.width / 2f, r.height), buttonLabel);
        }

        public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null) =>
            Widgets.CheckboxLabeled(GetRect(24f), label, ref checkOn);
    }

    public class TabRecord
    {
        public string label;
        public Action clickedAction;
        public bool selected;
        public TabRecord(string label, Action clickedAction, bool selected)
        {
            this.label = label;
            this.clickedAction = clickedAction;
            this.selected = selected;
        }
    }

    public static class TabDrawer
    {
        public static TabRecord DrawTabs(Rect baseRect, List<TabRecord> tabs, float maxTabWidth = 200f)
        {
            float width = Math.Min(maxTabWidth, baseRect.width / Math.Max(1, tabs.Count));
            TabRecord clicked = null;
            for (int i = 0; i < tabs.Count; i++)
            {
                var r = new Rect(baseRect.x + i * width, baseRect.y, width, baseRect.height);
                if (Widgets.ButtonText(r, tabs[i].label + (tabs[i].selected ? " (selected)" : ""))) clicked = tabs[i];
            }
            clicked?.clickedAction();
            return clicked;
        }
    }

    public enum GizmoState { Clear, Interacted, Mouseover }

    public struct GizmoResult
    {
        public GizmoState State;
        public GizmoResult(GizmoState state) { State = state; }
    }

    public struct GizmoRenderParms { }

    public abstract class Gizmo
    {
        public bool disabled;
        public string disabledReason;
        private float order;

        public virtual float Order { get => order; set => order = value; }

        public void Disable(string reason = null)
        {
            disabled = true;
            disabledReason = reason;
        }

        public virtual float GetWidth(float maxWidth) => 75f;

        public abstract GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth, GizmoRenderParms parms);
    }

    /// <summary>A button gizmo: shows its label; a click on an enabled one runs ProcessInput.</summary>
    public class Command : Gizmo
    {
        public string defaultLabel;
        public string defaultDesc;
        public Texture2D icon;
        public int groupKey;

        public virtual string LabelShown => defaultLabel + (disabled ? $" (disabled: {disabledReason})" : "");

        public virtual void ProcessInput(Event ev) { }

        public override GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth, GizmoRenderParms parms)
        {
            var rect = new Rect(topLeft.x, topLeft.y, GetWidth(maxWidth), 75f);
            Widgets.Label(rect, LabelShown);
            if (Widgets.ButtonInvisible(rect) && !disabled)
            {
                ProcessInput(Event.current);
                return new GizmoResult(GizmoState.Interacted);
            }
            return new GizmoResult(GizmoState.Clear);
        }
    }

    public class Command_Action : Command
    {
        public Action action;
        public override void ProcessInput(Event ev) => action();
    }

    public class Command_Toggle : Command
    {
        public KeyBindingDef hotKey;
        public Func<bool> isActive;
        public Action toggleAction;
        public SoundDef turnOnSound;
        public SoundDef turnOffSound;
        public string tutorTag;

        public override string LabelShown => base.LabelShown + (isActive() ? " [on]" : " [off]");
        public override void ProcessInput(Event ev) => toggleAction();
    }

    public class Command_Target : Command
    {
        public TargetingParameters targetingParams;
        public Action<LocalTargetInfo> action;
        public override void ProcessInput(Event ev) => Find.Targeter.BeginTargeting(targetingParams, action);
    }

    /// <summary>The inspect pane's gizmo row, laid out left to right by Order at the bottom of the screen.</summary>
    public static class GizmoGridDrawer
    {
        /// <summary>
        /// Lays every gizmo out in one row and ignores groupKey. The host merges commands that
        /// share a group key and wraps the grid onto more rows.
        /// </summary>
        public static void DrawGizmoGrid(IEnumerable<Gizmo> gizmos, float startX)
        {
            float x = startX;
            foreach (Gizmo g in gizmos.OrderBy(g => g.Order).ToList())
            {
                g.GizmoOnGUI(new Vector2(x, UI.screenHeight - 85f), 1000f, default);
                x += g.GetWidth(1000f) + 5f;
            }
        }
    }

    public static class UI
    {
        public const float screenWidth = 1920f, screenHeight = 1080f;
    }

    /// <summary>One frame of the host's interface: the selected thing's gizmos, then the windows.</summary>
    public static class UIRoot
    {
        public static void UIRootOnGUI()
        {
            Widgets.drawn.Clear();
            Event e = Event.current;
            bool overWindow = e != null && Find.WindowStack.Windows.Any(w => w.windowRect.Contains(e.mousePosition));
            if (overWindow) Event.current = null;
            if (Find.Selector.SingleSelectedThing is Thing t) GizmoGridDrawer.DrawGizmoGrid(t.GetGizmos(), 10f);
            Event.current = e;
            Find.WindowStack.WindowStackOnGUI();
        }
    }

    public abstract class Window
    {
        public Rect windowRect;
        public virtual Vector2 InitialSize => new Vector2(500f, 500f);

        public virtual void PreOpen() { }
        public virtual void PreClose() { }
        public abstract void DoWindowContents(Rect inRect);

        public virtual void Close(bool doCloseSound = true) => Find.WindowStack.TryRemove(this);
    }

    public class WindowStack
    {
        private readonly List<Window> windows = new List<Window>();
        public IEnumerable<Window> Windows => windows;

        public void Add(Window window)
        {
            window.PreOpen();
            Vector2 size = window.InitialSize;
            window.windowRect = new Rect((UI.screenWidth - size.x) / 2f, (UI.screenHeight - size.y) / 2f, size.x, size.y);
            windows.Add(window);
        }

        public bool TryRemove(Window window)
        {
            if (!windows.Contains(window)) return false;
            window.PreClose();
            windows.Remove(window);
            return true;
        }

        /// <summary>Draws each window; a click goes only to the top-most window under the mouse.</summary>
        public void WindowStackOnGUI()
        {
            Event e = Event.current;
            Window target = e != null && e.type == EventType.MouseDown ? windows.LastOrDefault(w => w.windowRect.Contains(e.mousePosition)) : null;
            foreach (Window w in windows.ToList())
            {
                if (!windows.Contains(w)) continue;
                Event.current = w == target ? e : null;
                Widgets.BeginGroup(w.windowRect);
                w.DoWindowContents(new Rect(0f, 0f, w.windowRect.width, w.windowRect.height));
                Widgets.EndGroup();
            }
            Event.current = e;
        }
    }

    public class FloatMenuOption
    {
        public string Label;
        public Action action;
        public FloatMenuOption(string label, Action action) { Label = label; this.action = action; }
        public void Chosen() => action?.Invoke();
    }

    public class FloatMenu : Window
    {
        public List<FloatMenuOption> options;
        public FloatMenu(List<FloatMenuOption> options) { this.options = options; }

        public override Vector2 InitialSize => new Vector2(300f, 30f * options.Count);

        public override void DoWindowContents(Rect inRect)
        {
            for (int i = 0; i < options.Count; i++)
            {
                if (Widgets.ButtonText(new Rect(0f, 30f * i, inRect.width, 30f), options[i].Label))
                {
                    options[i].Chosen();
                    Close();
                }
            }
        }
    }

    /// <summary>The host's settings window for one mod: its contents each frame, settings written on close.</summary>
    public class Dialog_ModSettings : Window
    {
        private readonly Mod mod;
        public Dialog_ModSettings(Mod mod) { this.mod = mod; }

        public override Vector2 InitialSize => new Vector2(900f, 700f);

        public override void DoWindowContents(Rect inRect)
        {
            Widgets.Label(new Rect(0f, 0f, inRect.width, 35f), mod.SettingsCategory());
            mod.DoSettingsWindowContents(new Rect(0f, 40f, inRect.width, inRect.height - 40f));
        }

        public override void PreClose() => mod.WriteSettings();
    }

    public class TargetingParameters
    {
        public bool canTargetLocations;
        public bool canTargetSelf;
        public bool canTargetPawns = true;
        public bool canTargetBuildings = true;
        public Predicate<TargetInfo> validator;

        public static TargetingParameters ForAttackAny() => new TargetingParameters { canTargetPawns = true, canTargetBuildings = true };

        /// <summary>
        /// Never checks canTargetSelf, and any thing that is not a pawn counts under
        /// canTargetBuildings. The host's CanTarget refuses the caster when canTargetSelf is false
        /// and has a separate flag for items.
        /// </summary>
        public bool CanTarget(LocalTargetInfo t) =>
            (t.HasThing ? (t.Thing is Pawn ? canTargetPawns : canTargetBuildings) : canTargetLocations && t.Cell.IsValid)
            && (validator == null || validator(new TargetInfo(t.Cell, Find.CurrentMap)));
    }

    /// <summary>Map targeting: a run picks with ClickTarget, or cancels with StopTargeting.</summary>
    public class Targeter
    {
        private TargetingParameters targetParams;
        private Action<LocalTargetInfo> action;
        private Action actionWhenFinished;

        public bool IsTargeting => action != null;

        public void BeginTargeting(TargetingParameters targetParams, Action<LocalTargetInfo> action, Pawn caster = null, Action actionWhenFinished = null)
        {
            this.targetParams = targetParams;
            this.action = action;
            this.actionWhenFinished = actionWhenFinished;
        }

        public bool ClickTarget(LocalTargetInfo target)
        {
            if (!IsTargeting || !targetParams.CanTarget(target)) return false;
            Action<LocalTargetInfo> a = action;
            Action finished = actionWhenFinished;
            action = null;
            actionWhenFinished = null;
            a(target);
            finished?.Invoke();
            return true;
        }

        public void StopTargeting()
        {
            Action finished = actionWhenFinished;
            action = null;
            actionWhenFinished = null;
            finished?.Invoke();
        }
    }

    public class Selector
    {
        private readonly List<object> selected = new List<object>();
        public Thing SingleSelectedThing => selected.Count == 1 ? selected[0] as Thing : null;
        public void Select(object obj) { if (!selected.Contains(obj)) selected.Add(obj); }

        /// <summary>The player's right-click on a map cell: each selected pawn the player may command there walks to it; the others are refused.</summary>
        public void OrderSelectedTo(IntVec3 cell)
        {
            foreach (Pawn p in selected.OfType<Pawn>())
            {
                if (p.Drafted && (p.IsColonistPlayerControlled || p.IsColonyMech && MechanitorUtility.InMechanitorCommandRange(p, cell)))
                    p.jobs.TryTakeOrderedJob(JobMaker.MakeJob(JobDefOf.Goto, cell));
                else
                    Messages.Message($"{p.LabelShort} cannot be ordered there.", MessageTypeDefOf.RejectInput, false);
            }
        }
    }

    public class Message
    {
        public string text;
        public MessageTypeDef def;
        public Thing lookTarget;
        public override string ToString() => text;
    }

    public static class Messages
    {
        public static readonly List<Message> liveMessages = new List<Message>();

        public static void Message(string text, MessageTypeDef def, bool historical = true) => Message(text, null, def, historical);

        public static void Message(string text, Thing lookTargets, MessageTypeDef def, bool historical = true)
        {
            liveMessages.Add(new Message { text = text, def = def, lookTarget = lookTargets });
            Console.WriteLine($"[Message:{def?.defName}] {text}");
        }
    }

    public static class Log
    {
        public static readonly List<string> messages = new List<string>();
        private static readonly HashSet<int> usedKeys = new HashSet<int>();

        private static void Add(string kind, string text)
        {
            messages.Add($"[{kind}] {text}");
            Console.WriteLine($"[{kind}] {text}");
        }

        public static void Message(string text) => Add("Log", text);
        public static void Warning(string text) => Add("Warning", text);
        public static void Error(string text) => Add("Error", text);
        public static void ErrorOnce(string text, int key) { if (usedKeys.Add(key)) Error(text); }
    }

    public static class SolidColorMaterials
    {
        public static Texture2D NewSolidColorTexture(Color color) => new Texture2D($"solid {color.r:0.##},{color.g:0.##},{color.b:0.##}");
    }

    public static class MaterialPool
    {
        public static Material MatFrom(string texPath, Shader shader) => new Material { name = texPath };
    }

    public static class ShaderDatabase
    {
        public static readonly Shader Transparent = new Shader();
    }

    public static class MeshPool
    {
        public static readonly Mesh plane10 = new Mesh();
    }

    /// <summary>Flecks are visual only: no-ops in the stand-in.</summary>
    public static class FleckMaker
    {
        public static void Static(Vector3 loc, Map map, FleckDef def, float scale = 1f) { }
        public static void Static(IntVec3 cell, Map map, FleckDef def, float scale = 1f) { }
        public static void ThrowDustPuff(Vector3 loc, Map map, float scale) { }
        public static void ThrowDustPuffThick(Vector3 loc, Map map, float scale, Color color) { }
        public static void ThrowSmoke(Vector3 loc, Map map, float size) { }
        public static void ThrowMicroSparks(Vector3 loc, Map map) { }
    }

    public static class MoteMaker
    {
        /// <summary>Floating text is printed to the console.</summary>
        public static void ThrowText(Vector3 loc, Map map, string text, float timeBeforeStartFadeout = -1f) =>
            Console.WriteLine($"[Text at {loc}] {text}");

        /// <summary>Visual only: a no-op.</summary>
        public static void MakeInteractionOverlay(ThingDef moteDef, Thing a, Thing b, Vector3 offsetA, Vector3 offsetB) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute { }
}

namespace Verse.Sound
{
    /// <summary>Sound is a no-op in the stand-in.</summary>
    public static class SoundStarter
    {
        public static void PlayOneShot(this SoundDef soundDef, TargetInfo info) { }
    }
}

namespace Verse.AI.Group
{
    /// <summary>Placeholder so the namespace exists; no job uses it.</summary>
    public class Lord { }
}

namespace Verse.Noise
{
    /// <summary>Placeholder so the namespace exists; no job uses it.</summary>
    public class ModuleBase { }
}

namespace LudeonTK
{
    /// <summary>Placeholder so the namespace exists; no job uses it.</summary>
    public class DebugActionAttribute : System.Attribute { }
}

namespace RimWorld
{
    using Verse;

    public class MainTabWindow : Window
    {
        public override Vector2 InitialSize => new Vector2(1010f, 684f);
        public override void DoWindowContents(Rect inRect) { }
    }

    public enum KnowledgeAmount { SpecificInteraction }

    /// <summary>The tutor is not simulated: a no-op.</summary>
    public static class PlayerKnowledgeDatabase
    {
        public static void KnowledgeDemonstrated(ConceptDef def, KnowledgeAmount amount) { }
    }

    public static class TexCommand
    {
        public static readonly Texture2D Attack = new Texture2D("UI/Commands/Attack");
        public static readonly Texture2D CannotShoot = new Texture2D("UI/Commands/CannotShoot");
        public static readonly Texture2D Draft = new Texture2D("UI/Commands/Draft");
    }
}
