/*
 * Draws a 140 by 75 panel showing a cooldown as an orange bar that fills as the cooldown runs out,
 * labelled with either the seconds left or a ready text. It holds no link to anything. Whoever
 * shows it writes cooldownTicksCurrent and cooldownTicksMax, read here as ticks elapsed and total
 * length.
 */
using UnityEngine;
using Verse;

namespace ProtossMech
{
    [StaticConstructorOnStartup]
    public class Gizmo_PurifierCooldownStatus : Gizmo
    {
        // Made once at startup and shared by every draw.
        private static readonly Texture2D BarTex = SolidColorMaterials.NewSolidColorTexture(new Color(1f, 0.6f, 0.2f));

        public float cooldownTicksCurrent = 0f;
        public float cooldownTicksMax = 6000f;

        public override float GetWidth(float maxWidth)
        {
            return 140f;
        }

        public override float Order => 101f;

        public override GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth, GizmoRenderParms parms)
        {
            Rect rect = new Rect(topLeft.x, topLeft.y, GetWidth(maxWidth), 75f);
            Widgets.DrawWindowBackground(rect);

            Rect titleRect = new Rect(rect.x + 6f, rect.y + 6f, rect.width - 12f, 20f);
            Text.Font = GameFont.Tiny;
            Widgets.Label(titleRect, "ProtossMech.Purifier.Title".Translate());

            Rect barRect = new Rect(rect.x + 6f, rect.y + 30f, rect.width - 12f, 24f);
            // Example: 1500 of 6000 elapsed gives 0.25, so the bar is 0.75 full and the label says
            // 75 seconds, from the ceiling of 4500 / 60 at 60 ticks a second.
            float fillPercent = Mathf.Clamp01(cooldownTicksCurrent / cooldownTicksMax);
            // 使用浅橘色填充条满（1 - 当前冷却比例）
            Widgets.FillableBar(barRect, 1f - fillPercent, BarTex);

            Text.Font = GameFont.Small;
            Rect countRect = new Rect(barRect.x, barRect.y + 2f, barRect.width, barRect.height);
            Text.Anchor = TextAnchor.MiddleCenter;
            GUI.color = Color.white;
            int remainingTimeInSeconds = Mathf.CeilToInt((cooldownTicksMax - cooldownTicksCurrent) / 60f);
            // Once current reaches max, the seconds drop to zero or below and the ready text is
            // shown instead.
            string cooldownText = remainingTimeInSeconds > 0 ?
                "ProtossMech.Purifier.CooldownText".Translate(remainingTimeInSeconds) :
                "ProtossMech.Purifier.ReadyText".Translate();
            Widgets.Label(countRect, cooldownText);
            Text.Anchor = TextAnchor.UpperLeft;

            return new GizmoResult(GizmoState.Clear);
        }
    }
}
