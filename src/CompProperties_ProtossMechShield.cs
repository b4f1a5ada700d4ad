/*
 * Tunable values for the ProtossMechShield comp, read from XML. Defaults are 100 energy max, 0.2
 * gain per tick, a 600-tick recharge delay and draw sizes from 1.2 to 2.0.
 */
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace ProtossMech;

public class CompProperties_ProtossMechShield : CompProperties
{
    public float energyMax = 100.0f;
    public float energyGainPerTick = 0.2f;
    public int ticksToBeginRecharge = 600;
    public float minDrawSize = 1.2f;
    public float maxDrawSize = 2.0f;
    
    public List<string> hediffWhitelist = new();
    
    // 用于决定是否拥有更坚固的护盾
    public bool HardenedShields = false;

    public CompProperties_ProtossMechShield()
    {
        compClass = typeof(ProtossMechShield);
    }
}
