using RimWorld;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace ProtossMech
{
    // 自定义Def类：包含一个字符串列表，用于指定默认允许的Hediff。
    public class DefaultAllowedHediffsDef : Def
    {
        // 列出默认允许的Hediff的defName
        public List<string> hediffs;
    }
}
