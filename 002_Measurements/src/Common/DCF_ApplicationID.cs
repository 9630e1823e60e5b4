namespace Measurements.Common {
    /// <summary>
    /// Numbers are explicit and have gaps (33, 53, 111 and 112 are unused). New ids must not reuse
    /// a number that is already taken.
    /// </summary>
    public enum DCF_ApplicationID {
        AppId_Unused = 0,

        AppId_TestBench = 1,

        AppId_ShaftVertical = 2,
        AppId_ShaftMachineTrain = 3,
        AppId_Values = 4,
        AppId_ShaftHorizontal = 5,

        AppId_FlangeFlatness = 6,
        AppId_FlangeParallellity = 7,


        AppId_ShaftCardan = 8,

        AppId_BTA = 9,
        AppId_Vibrometer = 10,

        AppId_Squareness = 11, // TestBench, Straightness
        AppId_SpindleDirection = 12, //TestBench, Parallelity
        AppId_Plumbline = 13, // TestBench, Parallelity
        AppId_HalfCircle = 14, // Alignment Tools, On circle stone method
        AppId_CenterOfCircle = 15, // Alignment Tools, On circle, Cheshire method helper
        AppId_Parallelity = 16,
        AppId_Flatness = 17,
        AppId_Straightness = 18,

        AppId_StraightnessFourPoints = 19,
        AppId_StraightnessMultiPoints = 20,
        AppId_OffsetAndAngle = 21,

        AppId_ShaftHorizontal_AX3 = 22,
        AppId_ShaftMachineTrainSmall = 23,

        /// <summary>
        /// Ids from here upward mark settings and options rather than measuring modes.
        /// </summary>
        AppId_Calibration = 30,
        AppID_Softfoot = 31,

        AppId_Twist = 32, // PSD Twist

        AppId_FlangeFlatness_2_Section = 34, // for example other side of the flange
        AppId_Paralens = 35,
        AppId_Paraprism = 36,
        AppId_Roundness = 37,

        AppId_FlangeFlatness_3_PartOfFlange = 38,
        AppId_RoundnessXY = 39,

        AppId_Wind_turbine = 50,

        AppId_NorreDex = 51, // general
        AppId_NorreDex_PGT25p_Shaft = 52,
        AppId_NorreDex_PGT25_ThreePoint = 54, // machine train, 3 point

        AppId_GE = 55,
        AppId_Priredor = 56,
        AppId_Angu200c = 57,
        AppId_Angu200f = 58,

        AppId_FilterSettings = 98,
        AppId_BatteryMonitor = 99,
        AppId_RateMod = 100,
        AppId_Paraline = 101,

        AppId_Midrange = 102,

        AppId_NonUS = 103,
        AppId_HighRes = 104,
        AppId_BlockBarCodeSave = 105,
        AppId_Multipoint = 106,
        AppId_LegacyMode = 107,
        AppId_Favorites = 108,
        AppId_Show_non_generic_applications = 109,
        AppId_Filter_QuickOnOff = 110,
        AppId_PDF_Support = 113,
        /// <summary>
        /// AppId_None is 200, so it is a different value from AppId_Unused, which is 0.
        /// </summary>
        AppId_None = 200,
        /// <summary>
        /// Ids from here on are named only by their number. The trailing notes give their meaning
        /// where one is known.
        /// </summary>
        AppId_405 = 405, // Parellelity for laser svep
        AppId_406 = 406, // God parallellitet på pressvalsar
        AppId_420 = 420, // Resettings proximity sensors
        AppId_421 = 421,
        AppId_530 = 530, //Wind Energy
        AppId_540 = 540,
        AppId_541 = 541,
        AppId_580 = 580,
        AppId_705 = 705, // 4 Point + Roll
        AppId_710 = 710, // Centrelining
        AppId_720 = 720, //Diesel Generator Setting
        AppId_910 = 910, // Cardan
        AppId_915 = 915, // Trolley
        AppId_920 = 920,
        AppId_930 = 930, // Free Move
        AppId_940 = 940,
        AppId_941 = 941, // Shaft to Shaft
        AppId_950 = 950,
        AppId_960 = 960,
        AppId_970 = 970,
        AppId_975 = 975,
        AppId_980 = 980,
        AppId_demo = 1000
    }
}
