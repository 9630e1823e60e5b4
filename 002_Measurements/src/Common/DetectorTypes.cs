/*
 * Lists the detector and accessory kinds whose number is saved as the internal_type attribute of a
 * detector value, so each member's value is part of the stored data. Members without an explicit
 * number take the previous value plus one.
 */
namespace Measurements.Common {
    /// <summary>
    /// Numbers are implicit until Telberio_E5, so inserting a member earlier shifts every later
    /// value and breaks saved internal_type numbers.
    /// </summary>
    public enum DetectorTypes {
        Reserved,

        VibrometerUnit,
        BTAUnit,

        SUnit10x10,
        SUnit30x30,

        MUnit10x10,
        MUnit30x30,

        E5Unit10x10,
        E5Unit30x30,

        Extruder10x10,
        Extruder30x30,

        TempSensor,

        BatteryPack3Wh,
        BatteryPack8Wh,
        BatteryPack16Wh,
        BatteryPack27Wh,
        BatteryPack36Wh,

        BluetoothBatteryPack8Wh,
        BluetoothBatteryPack16Wh,
        BluetoothBatteryPack27Wh,
        BluetoothBatteryPack36Wh,

        D22D75Laser,
        D23Laser,
        BTALaser,

        LineUnitStationary4x18,
        LineUnitStationary4x28,

        LineUnitMovable4x18,
        LineUnitMovable4x28,

        MitutoyoAdaptor,

        Paraline,

        SPlus10x10PSD,
        SPlus20x20PSD,
        SPlus30x30PSD,

        MPlus10x10PSD,
        MPlus20x20PSD,
        MPlus30x30PSD,

        E7unit20x20PSD,
        E9unit20x20PSD,

        E4Plus20x20PSD,

        LMBT_M_2x18,
        LMBT_S_2x18,
        LMBT_M_2x28,
        LMBT_S_2x28,
        LMBT_M_2x12,
        LMBT_S_2x12,

        E8unit20x20PSD,

        Plastique,
        BTABTUnit,
        E3_unit_30x30_2_axis, //E3

        E_unit_30x30_1_axis, // E unit 30x30

        /// <summary>
        /// Jumps to 52 after E_unit_30x30_1_axis at 49, so 50 and 51 have no member.
        /// </summary>
        Telberio_E5 = 52,
        E290_Level,
        E2_LensAngleSensor,

        Privolin,
        Taltavel,

        XT40_LM_M_28,
        XT40_LM_S_28,

        XT30_LM_M_18,
        XT30_LM_S_18,

        XT50_M,
        XT50_S,

        /// <summary>
        /// XT60_M is 65 and XT60_S is 66, which leaves 63 and 64 unassigned after XT50_S at 62.
        /// </summary>
        XT60_M = 65, XT60_S,
        /// <summary>
        /// XT70_M is 69 and XT70_S is 70, so XT290 follows as 71 and XT_BTA as 72.
        /// </summary>
        XT70_M = 69, XT70_S,
        XT290,
        XT_BTA,

        /// <summary>
        /// Set to 74, so 73 has no member.
        /// </summary>
        XT9unit20x20PSD = 74,
        /// <summary>
        /// Starts a group at 256, running E5Unit20x20 to MUnit20x20 as 256 to 259. SUnit20x20, at
        /// 258, is the default type in DetectorValueBase.
        /// </summary>
        E5Unit20x20 = 256 + 0,
        E4Unit20x4 = 256 + 1,
        SUnit20x20 = 256 + 2,
        MUnit20x20 = 256 + 3,
        Unknown = 65535
    }
}
