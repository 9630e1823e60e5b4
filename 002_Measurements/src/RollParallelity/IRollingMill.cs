/*
 * Manages a list of rolls with one reference roll. It adds rolls, fetches them by index, deletes
 * the last roll or all rolls, and reports each roll's angles and tolerance checks. It also gives
 * all-within flags and maximum and minimum angle values, with tolerances supplied by a settable
 * handler.
 */
using System.Collections.Generic;

namespace Measurements.RollParallelity
{
    public interface  IRollingMill
    {
        IList<IRoll> Rolls { get; set; }
        IRoll ReferenceRoll { get; set; }

        IRoll GetRoll(int index);

        IRoll AddRoll();
        IRoll AddRoll(double length, string name);
        void DeleteLastRoll();
        void DeleteAllRolls();
        double GetVerticalAngle(IRoll roll);
        double GetHorizontalAngle(IRoll roll);
        bool IsWithinVerticalTolerance(IRoll roll);
        bool IsWithinHorizontalTolerance(IRoll roll);
        bool AllWithinVerticalTol { get; }
        bool AllWithinHorizontalTol { get; }
        double MaxVerticalValue { get; }
        double MinVerticalValue { get; }
        double MaxHorizontalValue { get; }
        double MinHorizontalValue { get; }

        ToleranceHandlerRollParallelity ToleranceHandler { get; set; }
    }
}
