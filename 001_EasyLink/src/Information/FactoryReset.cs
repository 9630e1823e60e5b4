namespace EasyLink.Information
{
    /// <summary>
    /// Puts the program's folders back as installed. A reset can also be flagged for the next
    /// start; the flag is kept in the registry until the reset is done.
    /// </summary>
    static class FactoryReset
    {
        public static bool FactoryResetNextStart
        {
            get { return Registry.get("factoryresetnextstart", "setup") == "1"; }
            set { Registry.set("factoryresetnextstart", value ? "1" : "0", Info.TYPE.USER, "setup"); }
        }

        public static void DoFactoryReset()
        {
            Directories.FactoryReset();
            FactoryResetNextStart = false;
        }
    }
}
