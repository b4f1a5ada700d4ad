/*
 * A main tab that lists every player colony mech on all maps and lets the player move one of them
 * to a chosen cell. PreOpen fills the list, and DoWindowContents draws one row with a warp button
 * per mech. The button closes the window and starts targeting, and the picked cell goes to
 * ExecuteWarp, which moves the mech only when a player-owned Pylon stands within 20 cells of it. A
 * static targeting flag is raised while picking and cleared when picking ends.
 */
using UnityEngine;
using Verse;
using Verse.Sound;
using RimWorld;
using RimWorld.Planet;
using System.Collections.Generic;
using System.Linq;

namespace ProtossMech
{
    public class MainTabWindow_Warp : MainTabWindow
    {
        private List<Pawn> controllableMechs = new List<Pawn>();
        private Vector2 scrollPosition = Vector2.zero;

        public override Vector2 InitialSize => new Vector2(550f, 600f);

        public override void PreOpen()
        {
            base.PreOpen();
            // The list is built once per opening. Mechs that spawn while the window is open appear
            // only after reopening; mechs that die or leave the map drop out as it draws.
            RefreshControllableMechs();
        }

        private void RefreshControllableMechs()
        {
            controllableMechs.Clear();
            // Gathers from every map, so mechs on other maps can be warped to the map being
            // viewed.
            foreach (var map in Find.Maps)
            {
                controllableMechs.AddRange(map.mapPawns.AllPawns
                    .Where(p => p.IsColonyMech && p.Faction == Faction.OfPlayer));
            }
        }

        public override void DoWindowContents(Rect inRect)
        {
            // Each row reads the mech's map, so mechs that are no longer spawned are dropped
            // first; this also keeps the row count right.
            controllableMechs.RemoveAll(m => !m.Spawned);
            // Rows are 50 high, 40 for the box and 10 for the gap, so three mechs need 150. The 16
            // taken off the width is left for the scrollbar.
            var scrollRect = new Rect(0f, 0f, inRect.width - 16f, controllableMechs.Count * 50f);
            Widgets.BeginScrollView(inRect, ref scrollPosition, scrollRect);

            float y = 0f;
            foreach (Pawn mech in controllableMechs)
            {
                Rect mechRow = new Rect(10f, y, scrollRect.width - 20f, 40f);
                Widgets.DrawBoxSolid(mechRow, new Color(0.2f, 0.2f, 0.2f, 0.5f));

                Rect iconRect = new Rect(mechRow.x + 5f, mechRow.y + 5f, 40f, 40f);
                Widgets.ThingIcon(iconRect, mech);
                Rect labelRect = new Rect(iconRect.xMax + 10f, mechRow.y + 5f, 200f, 20f);
                Widgets.Label(labelRect, mech.LabelCap);

                Rect infoLabelRect = new Rect(labelRect.x, labelRect.yMax, 200f, 20f);
                string locationInfo = "ProtossMech.InfoText".Translate(mech.kindDef.label, mech.Map.Parent.LabelCap);
                Widgets.Label(infoLabelRect, locationInfo);

                Rect warpButtonRect = new Rect(mechRow.xMax - 100f - 5f, mechRow.y + 10f, 100f, 30f);
                if (Widgets.ButtonText(warpButtonRect, "ProtossMech.WarpButton".Translate()))
                {
                    StartTargetingFor(mech);
                }
                y += 50f;
            }
            Widgets.EndScrollView();
        }

        private void StartTargetingFor(Pawn mechToWarp)
        {
            // From here the flag stays raised until the pick callback or the finish callback
            // clears it.
            this.Close();

            WarpTargetingState.IsTargetingForWarp = true;

            // Only a standable cell can be picked, so a mech is never warped into a wall.
            TargetingParameters tp = new TargetingParameters { canTargetLocations = true, canTargetSelf = false, canTargetPawns = false, canTargetBuildings = false, validator = (TargetInfo t) => t.Cell.Standable(t.Map), };

            Find.Targeter.BeginTargeting(tp, (LocalTargetInfo target) =>
            {
                ExecuteWarp(mechToWarp, target.Cell);
                WarpTargetingState.IsTargetingForWarp = false;
            },
            null,
            () => WarpTargetingState.IsTargetingForWarp = false
            );
        }

        private void ExecuteWarp(Pawn mechToWarp, IntVec3 targetCell)
        {
            // The target lies on the viewed map, which can differ from the mech's own map.
            Map map = Find.CurrentMap;
            bool nearEnergyField = false;

            // Any thing with defName Pylon owned by the player within a radius of 20 counts, and
            // the search stops at the first one found.
            foreach (Thing t in GenRadial.RadialDistinctThingsAround(targetCell, map, 20f, true))
            {
                if (t.def.defName == "Pylon" && t.Faction == Faction.OfPlayer)
                {
                    nearEnergyField = true;
                    break;
                }
            }

            if (nearEnergyField)
            {
                Map sourceMap = mechToWarp.Map;

                // The source effects are made before DeSpawn, while the old position and map still
                // hold the mech.
                SoundDefOf.Psycast_Skip_Entry.PlayOneShot(new TargetInfo(mechToWarp.Position, sourceMap));
                FleckMaker.Static(mechToWarp.Position, sourceMap, FleckDefOf.PsycastAreaEffect, 2f);

                mechToWarp.DeSpawn();
                GenSpawn.Spawn(mechToWarp, targetCell, map);

                SoundDefOf.Psycast_Skip_Exit.PlayOneShot(new TargetInfo(mechToWarp.Position, map));
                FleckMaker.Static(mechToWarp.Position, map, FleckDefOf.PsycastAreaEffect, 2f);

                Messages.Message("ProtossMech.WarpSuccess".Translate(mechToWarp.LabelCap), MessageTypeDefOf.PositiveEvent, false);
            }
            else
            {
                Messages.Message("ProtossMech.EnergyFieldRequired".Translate(), MessageTypeDefOf.RejectInput, false);
            }
        }
    }
}
