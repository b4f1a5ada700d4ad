/*
 * Draws a fixed 140 by 75 panel with a title, a grey bar filled to the shield's energy share, and
 * a cyan energy-over-maximum label on top. The shield field has to be set before the gizmo is
 * drawn. The gizmo only reads it and never reports a click.
 */
using UnityEngine;
using Verse;

namespace ProtossMech
{
    [StaticConstructorOnStartup]
    public class Gizmo_ProtossMechShieldStatus : Gizmo
    {
        public ProtossMechShield shield;
        // Made once at startup and shared by every draw.
        private static readonly Texture2D BarTex = SolidColorMaterials.NewSolidColorTexture(Color.grey);

        public override float GetWidth(float maxWidth)
        {
            return 140f;
        }

        public override GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth, GizmoRenderParms parms)
        {
            Rect rect = new Rect(topLeft.x, topLeft.y, GetWidth(maxWidth), 75f);
            Widgets.DrawWindowBackground(rect);

            Rect titleRect = new Rect(rect.x + 6f, rect.y + 6f, rect.width - 12f, 20f);
            Text.Font = GameFont.Tiny;
            Widgets.Label(titleRect, "ProtossMech.ShieldStatus.Title".Translate());

            Rect barRect = new Rect(rect.x + 6f, rect.y + 30f, rect.width - 12f, 24f);
            // Example: energy 45 of 150 fills 0.3 of the bar, and the label shows both values
            // rounded to whole numbers.
            float fillPercent = shield.Energy / shield.EnergyMax;
            // 使用纯灰色作为填充
            Widgets.FillableBar(barRect, fillPercent, BarTex);

            Text.Font = GameFont.Small;
            Rect countRect = new Rect(barRect.x, barRect.y + 2f, barRect.width, barRect.height);
            Text.Anchor = TextAnchor.MiddleCenter;
            GUI.color = Color.cyan;
            string valueText = "ProtossMech.ShieldStatus.Value".Translate(
                shield.Energy.ToString("F0"),
                shield.EnergyMax.ToString("F0")
            );
            Widgets.Label(countRect, valueText);
            // Anchor and colour are global GUI state, so they are put back for whatever draws
            // next.
            Text.Anchor = TextAnchor.UpperLeft;
            GUI.color = Color.white;

            return new GizmoResult(GizmoState.Clear);
        }

        public override float Order => 100f;
    }
}
