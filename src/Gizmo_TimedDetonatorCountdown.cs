/*
 * Shows a CompTimedDetonator's remaining time as a green bar that empties toward a black
 * background, labelled in seconds. It reads the comp on every draw, so it never needs updating. It
 * returns a clear result because it is display only.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace ProtossMech
{
    // Gizmo（可视化按钮）：显示倒计时进度
    [StaticConstructorOnStartup]
    public class Gizmo_TimedDetonatorCountdown : Gizmo
    {
        private static readonly Texture2D FullBarTex = SolidColorMaterials.NewSolidColorTexture(new Color(0.2f, 0.8f, 0.2f));
        private static readonly Texture2D EmptyBarTex = SolidColorMaterials.NewSolidColorTexture(Color.black);

        private CompTimedDetonator comp;

        public Gizmo_TimedDetonatorCountdown(CompTimedDetonator comp)
        {
            this.comp = comp;
            // A low Order puts it ahead of gizmos with higher Order values.
            Order = -100f;
        }

        public override float GetWidth(float maxWidth)
        {
            return 140f;
        }

        public override GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth, GizmoRenderParms parms)
        {
            Rect overRect = new Rect(topLeft.x, topLeft.y, GetWidth(maxWidth), 75f);
            Rect contractedRect = overRect.ContractedBy(6f);

            Widgets.DrawWindowBackground(overRect);

            // Example: 150 of 300 ticks left fills half the bar and shows 2.5s.
            float pct = (float)comp.TicksRemaining / comp.Props.countdownTicks;

            Widgets.FillableBar(
                contractedRect,
                pct,
                FullBarTex,
                EmptyBarTex,
                doBorder: true
            );

            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.MiddleCenter;
            GUI.color = Color.white;

            string label = (comp.TicksRemaining / 60f).ToString("F1") + "s";
            Widgets.Label(contractedRect, label);

            // Resets the global text and colour state for later drawing.
            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Small;
            GUI.color = Color.white;

            return new GizmoResult(GizmoState.Clear);
        }
    }
}
