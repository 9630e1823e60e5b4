namespace EasyLink.Program.Enviroment
{
    /// <summary>
    /// Program-wide settings read by the reports.
    /// </summary>
    public static class MyApp
    {
        public static readonly AppSettings appSettings = new AppSettings();

        public class AppSettings
        {
            /// <summary>
            /// The angle unit of roll parallelism reports when the template keeps the default
            /// angle base (/angledefault).
            /// </summary>
            public Measurements.UnitType UnitTypeAngle = Measurements.UnitType.AngleFractionRollDefault;
        }
    }
}
