/*
 * Registers the mod, loads ProtossMechSetting into the static Settings that other code reads, and
 * builds the settings window. The General tab holds the overheat toggle. The Hediff Filter tab
 * lists every HediffDef, optionally narrowed to one mod's package, with one checkbox per def. A
 * checkbox shows the user's dictionary entry or, without one, whether the def is on the default
 * whitelist; any change writes an entry. IsHediffAllowed reads the same two sources in the same
 * order.
 */
using HarmonyLib;
using LudeonTK;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using Verse.AI;

namespace ProtossMech
{
    [StaticConstructorOnStartup]
    public class ProtossMechMain : Mod
    {
        public static ProtossMechSetting Settings;
        public static ProtossMechMain Instance;
        List<TabRecord> tabRecords;
        /// <summary>
        /// Filled on the first read of DefaultAllowedHediffs and kept from then on.
        /// </summary>
        private static List<string> _defaultAllowedHediffsCache;

        int selectedTab = 0; // 0:常规设置，1:Hediff过滤
        // Hediff列表相关

        Vector2 scrollPosition = Vector2.zero;
        /// <summary>
        /// Null means all packages; otherwise only hediffs whose modContentPack is this one are
        /// listed.
        /// </summary>
        ModContentPack selectedPackage = null; // 按模组包过滤

        public ProtossMechMain(ModContentPack content) : base(content)
        {
            Settings = GetSettings<ProtossMechSetting>();
            Instance = this;
        }

        public override string SettingsCategory()
        {
            return "Protoss Mech";
        }



        public static List<string> DefaultAllowedHediffs
        {
            get
            {
                // A missing def or a null hediffs list logs an error and caches an empty list, so
                // no hediff is default-allowed.
                if (_defaultAllowedHediffsCache == null)
                {
                    var setting = DefDatabase<DefaultAllowedHediffsDef>.GetNamed("ProtossMech_DefaultWhitelist", true);

                    if (setting != null && setting.hediffs != null)
                    {
                        _defaultAllowedHediffsCache = setting.hediffs;
                    }
                    else
                    {
                        Log.Error("[ProtossMech] Could not find DefaultAllowedHediffsDef with defName ProtossMech_DefaultWhitelist!");
                        _defaultAllowedHediffsCache = new List<string>();
                    }
                }
                return _defaultAllowedHediffsCache;
            }
        }

        void DrawHediffFilterUI(Rect rect)
        {
            Listing_Standard ls = new Listing_Standard();
            ls.Begin(rect);

            // 过滤模块化添加，（为兼容性）
            string filterLabel = selectedPackage?.Name ?? "All".Translate();
            if (ls.ButtonTextLabeled("Filter by package:", filterLabel))
            {
                // 创建模组包浮动菜单项
                List<FloatMenuOption> options = new List<FloatMenuOption>();
                options.Add(new FloatMenuOption("All".Translate(), () => selectedPackage = null));
                // Packages are taken from every loaded HediffDef, deduplicated and sorted by name,
                // with one menu option each.
                var allPackages = DefDatabase<HediffDef>.AllDefs
                    .Select(h => h.modContentPack)
                    .Distinct()
                    .OrderBy(p => p.Name);

                foreach (var package in allPackages)
                {
                    options.Add(new FloatMenuOption(package.Name, () => selectedPackage = package));
                }

                // 需手动打开浮动菜单，因为这是条目按钮而不是stackElementUnderMouse
                Find.WindowStack.Add(new FloatMenu(options));
            }
            ls.GapLine();
            // The scroll box takes whatever height is left below the filter button and the gap
            // line.
            Rect scrollBox = ls.GetRect(rect.height - ls.CurHeight);

            // 2. 筛选Hediff
            var allHediffs = DefDatabase<HediffDef>.AllDefsListForReading;

            // The package filter is re-run every time the tab is drawn.
            var filteredHediffs = allHediffs.Where(h => selectedPackage == null || h.modContentPack == selectedPackage).ToList();

            // 3. 绘制滚动列表
            float lineHeight = 24f;
            // Rows are assumed to be 24 high, so 300 listed hediffs need a 7200-high view. The
            // view is 16 narrower than the box to leave room for the scrollbar.
            float viewHeight = filteredHediffs.Count * lineHeight;
            Rect viewRect = new Rect(0, 0, scrollBox.width - 16f, viewHeight);

            Widgets.BeginScrollView(scrollBox, ref scrollPosition, viewRect);

            Listing_Standard listScroll = new Listing_Standard();
            listScroll.Begin(viewRect);

            foreach (var hediff in filteredHediffs)
            {
                // Defs without a defName are skipped because they cannot serve as dictionary keys.
                if (hediff == null || hediff.defName == null) continue;

                bool isChecked;
                // 判断状态
                if (Settings.hediffAllowDict.TryGetValue(hediff.defName, out bool val))
                {
                    isChecked = val;
                }
                else
                {
                    isChecked = DefaultAllowedHediffs.Contains(hediff.defName);
                }

                // Only an actual toggle writes to the dictionary, so untouched defs keep falling
                // back to the default whitelist.
                bool originalChecked = isChecked;

                // 渲染
                listScroll.CheckboxLabeled(
                    hediff.LabelCap,
                    ref isChecked,
                    hediff.description
                );

                // 变动时修改字典
                if (isChecked != originalChecked)
                {
                    Settings.hediffAllowDict[hediff.defName] = isChecked;
                }
            }

            listScroll.End();
            Widgets.EndScrollView();

            ls.End();
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            // A null dictionary is replaced before the defaults are seeded into it.
            if (Settings.hediffAllowDict == null)
            {
                Settings.hediffAllowDict = new Dictionary<string, bool>();
            }

            // Default whitelist entries with no entry yet are written as true, so a user's untick
            // of one is kept. This puts them in the dictionary that IsHediffAllowed reads first.
            foreach (var def in DefaultAllowedHediffs)
            {
                Settings.hediffAllowDict.TryAdd(def, true);
            }

            // 顶部（设置包括数值还有过滤硬化伤害）
            tabRecords = new List<TabRecord>
            {
                new TabRecord("General", () => selectedTab = 0, selectedTab == 0),
                new TabRecord("Hediff Filter", () => selectedTab = 1, selectedTab == 1)
            };
            // 绘制
            Rect tabRect = new Rect(inRect.x, inRect.y + 20f, inRect.width, 30f);
            TabDrawer.DrawTabs(tabRect, tabRecords);

            // Content starts 60 below the top, under the tabs, which are drawn at 20 with a height
            // of 30.
            Rect contentRect = new Rect(inRect.x, inRect.y + 60f, inRect.width, inRect.height - 60f);


            if (selectedTab == 0)
            {
                Listing_Standard listing = new Listing_Standard();
                listing.Begin(contentRect);
                listing.CheckboxLabeled("Apocalypse：Purifier Colossus", ref Settings.enableOverheat, "DON'T DO IT.");
                listing.End();

            }
            else if (selectedTab == 1)
            {
                DrawHediffFilterUI(contentRect);
            }
        }
    }
}
