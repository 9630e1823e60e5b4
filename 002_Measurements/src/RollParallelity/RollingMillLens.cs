/*
 * A rolling mill whose rolls are RollLens instances sharing one LaserReference, created with the
 * first roll and handed on to each later roll. Rolls_Lens is the typed list the serializer reads
 * and writes. Temperature and DetectorSerial gather each roll's lens sensor and level readings.
 * GetHorizontalAngle corrects the angle when only the reference roll has a vertical reading.
 */
using System;
using Measurements.Common;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using YAXLibCE;

namespace Measurements.RollParallelity
{
    [YAXSerializeAs("measurements")]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
    public class RollingMillLens : RollingMillBase
    {
        #region Inits

        public RollingMillLens()
        {
        }

        public RollingMillLens(int numberOfRolls)
            : base(numberOfRolls)
        {
            LaserReference laser = new LaserReference();
            for (int i = 0; i < numberOfRolls; i++)
            {
                RollLens roll = new RollLens(i, laser);
                _rolls.Add(roll);
            }
        }
        #endregion


        [YAXSerializableField]
        [YAXOrder(20)]
        [YAXSerializeAs("rolls")]
        public List<RollLens> Rolls_Lens 
        { 
            get
            {
                // Builds a new list on each read, so changes to the returned list do not reach
                // _rolls; a roll that is not a RollLens appears as null.
                List<RollLens> list = new List<RollLens>();
                foreach (IRoll r in _rolls)
                    list.Add(r as RollLens);
                return list;
            } 
            set
            {
                // Replaces _rolls wholesale; ReferenceRoll is recovered from the IsRef flags by
                // SetupAfterLoad.
                List<IRoll> rolls = new List<IRoll>();
                foreach (RollLens l in value)
                    rolls.Add(l);
                _rolls = rolls;
            }
        }


        public override List<string> DetectorSerial
        {
            get
            {
                // Keeps distinct serials in the order first met, unsorted; Temperature instead
                // keeps repeats and sorts.
                List<string> l = new List<string>(1);
                foreach (RollLens r in Rolls)
                {
                    if (r.LensSensorValue != null) if (!l.Contains(r.LensSensorValue.serialNumber.ToString())) l.Add(r.LensSensorValue.serialNumber.ToString());
                    if (r.LevelValue != null) if (!l.Contains(r.LevelValue.serialNumber.ToString())) l.Add(r.LevelValue.serialNumber.ToString());
                }

                return l;
            }
        }
        public override List<double> Temperature
        {
            get
            {
                List<double> l = new List<double>();
                foreach (RollLens r in Rolls)
                {
                    if (r.LensSensorValue != null)
                        l.Add(r.LensSensorValue.temperature);
                    if (r.LevelValue != null)
                        l.Add(r.LevelValue.temperature);
                }
                l.Sort();
                return l;
            }
        }

        public override IRoll AddRoll()
        {
            LaserReference laser;
            // The new roll reuses the last roll's laser, so all rolls share the first one's. Its
            // index is the current count, for example 2 when the mill holds two rolls.
            if (_rolls.Count == 0)
                laser = new LaserReference();
            else
                laser = _rolls.Last().LaserRef;
            RollLens roll = new RollLens(Rolls.Count, laser);
            _rolls.Add(roll);
            return roll;
        }

        public override IRoll AddRoll(double length, string name)
        {
            IRoll roll = AddRoll();
            if (roll is RollLens)
            {
                (roll as RollLens).Name = name;
                (roll as RollLens).Length = length;
            }
            return roll;
        }

        public override double GetHorizontalAngle(IRoll roll)
        {
            double refLens_H;
            // The reference's horizontal angle is subtracted only when it was measured; otherwise
            // 0 is used.
            if (ReferenceRoll != null && ReferenceRoll.Is_H_measured)
                refLens_H = ReferenceRoll.HorizontalAngle;
            else
                refLens_H = 0;
                
            double rollLens_H;
            // If this roll has a horizontal but no vertical reading and the reference has a
            // vertical one, the angle comes from GetHorizontalAngleSpecialV using the reference's
            // vertical angle.
            if (roll.Is_H_measured && !roll.Is_V_measured && ReferenceRoll != null && ReferenceRoll.Is_V_measured)
                rollLens_H = (roll as RollLens).GetHorizontalAngleSpecialV(ReferenceRoll.VerticalAngle);
            else
                rollLens_H = roll.HorizontalAngle;

            return rollLens_H - refLens_H;
        }

    }
}
