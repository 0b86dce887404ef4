/*
 * Combinable flag bits for battery state; Charging with LowCharge gives 10.
 */
namespace zensaNix
{
    using System;

    [Flags]
    public enum BatteryStatus : byte
    {
        HighCharge = 1,
        LowCharge = 2,
        CriticalCharge = 4,
        Charging = 8,
        NoBattery = 128
    }
}
