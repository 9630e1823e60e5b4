using System;
using System.Collections.Generic;
using Measurements;
using Measurements.Utilities;
using Measurements.Utilities.Calculations;
using Measurements.Shaft;
using Measurements.Shaft.Train;

namespace Measurements.Shaft.Train
{
    public class MachineTrain
    {

        public bool CustomReferenceLinesEnabled { get; set; }

        public PointD CustomVerticalReferenceLineP1 { get; set; }
        public PointD CustomVerticalReferenceLineP2 { get; set; }
        public PointD CustomHorizontalReferenceLineP1 { get; set; }
        public PointD CustomHorizontalReferenceLineP2 { get; set; }

        /// <summary>
        /// Gets the index of the machine in this train with the highest couplingindex found in any CouplingMeasurement, or -1 is they are all empty.<br />
        /// (Find the machine with the latest coupling measurement made).
        /// </summary>
        public int LastMeasuredCoupling
        {
            get
            {
                // Starting at 0 means a measurement with Id 0 or below is never counted. If no Id
                // is above 0, the result is -1.
                int maxId = 0;
                int maxMachineIndex = -1;
                for (int id = 0; id < this.machines.Count; id++)
                {
                    foreach (CouplingMeasurement cm in this.machines[id].measurements)
                    {
                        if (cm.Id > maxId)
                        {
                            maxId = cm.Id;
                            maxMachineIndex = id;
                        }
                    }
                }
                return maxMachineIndex;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="MachineTrain"/> has machine without feet.
        /// </summary>
        /// <value><c>true</c> if has machine without feet; otherwise, <c>false</c>.</value>
        public bool HasMachineWithoutFeet
        {
            get
            {
                foreach (Machine m in machines)
                {
                    if (m.ActiveFeetpair == 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public int MaxNumFeet
        {
            get
            {
                // With no machines this returns Int32.MinValue, not 0.
                int i = System.Int32.MinValue;
                foreach (Machine trainMachine in machines)
                {
                    if (trainMachine.ActiveFeetpair > i)
                        i = trainMachine.ActiveFeetpair;
                }
                return i;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="MachineTrain"/> is mirrored.
        /// </summary>
        /// <value><c>true</c> if mirrored; otherwise, <c>false</c>.</value>
        public bool IsMirrored
        { get { return sIndex > 0; } }

        /// <summary>
        /// Gets the index of the stationary machine.
        /// </summary>
        /// <value>The index of the stationary machine.</value>
        /// <returns>Index of tationary machine.</returns>
        public int sIndex;

        /// <summary>
        /// Gets the machines.
        /// </summary>
        /// <value>The machines.</value>
        public List<Machine> Machines
        { get { return machines; } }

        /// <summary>
        /// Gets the machine at the specified index.
        /// </summary>
        /// <returns>The machine.</returns>
        /// <param name="index">The index.</param>
        public Machine GetMachine(int index)
        {
            if (index < 0 || index > (machines.Count - 1))
                throw new ArgumentOutOfRangeException();
            return machines[index];
        }

        /// <summary>
        /// Gets the index of the stationary machine.
        /// </summary>
        /// <returns>Index of the stationary machine.</returns>
        public int GetStationaryMachineIndex()
        { return sIndex; }

        /// <summary>
        /// Gets the index of the movable machine.
        /// </summary>
        /// <returns>Index of the movable machine.</returns>
        public int GetFirstMovableMachineIndex()
        {
            // This assumes the movable machine is next to the stationary one, at index 0 or 1. A
            // train with fewer than two machines makes the getter below throw.
            if (sIndex == 0) return 1;
            return 0;
        }

        /// <summary>
        /// Gets the stationary machine.
        /// </summary>
        /// <returns>The stationary machine.</returns>
        public Machine GetStationaryMachine()
        {
            return machines[sIndex];
        }


        /// <summary>
        /// Gets the movable machine.
        /// </summary>
        /// <returns>The movable machine.</returns>
        public Machine GetFirstMovableMachine()
        {
            if (sIndex == 0) return machines[1];
            return machines[0];
        }

        /// <summary>
        /// Gets the mtchine train index for the specified machine object.
        /// </summary>
        /// <returns>The machine train index.</returns>
        /// <param name="m">Machine</param>
        public int GetMachineTrainIndex(Machine m)
        {
            for (int i = 0; i < machines.Count; i++)
            {
                // The search stops at the first match by Equals. A machine that is not in the
                // train gives -1, and the stationary and movable checks then treat it as movable
                // unless sIndex is -1.
                if (machines[i].Equals(m))
                { return i; }
            }
            return -1;

        }

        /// <summary>
        /// Determines whether the specified machine is stationary.
        /// </summary>
        /// <returns><c>true</c> if the specified machine is stationary; otherwise, <c>false</c>.</returns>
        /// <param name="i">The machine index.</param>
        public bool IsStationaryMachine(int i)
        {
            return (i == sIndex);
        }

        /// <summary>
        /// Determines whether the specified machine is a movable machine.
        /// </summary>
        /// <returns><c>true</c> if the specified machine is moving; otherwise, <c>false</c>.</returns>
        /// <param name="i">The machine index.</param>
        public bool IsMovableMachine(int i)
        {
            return !IsStationaryMachine(i);
        }

        /// <summary>
        /// Determines whether the specified machine is stationary.
        /// </summary>
        /// <returns><c>true</c> if the specified machine is stationary; otherwise, <c>false</c>.</returns>
        /// <param name="m">The machine.</param>
        public bool IsStationaryMachine(Machine m)
        {
            return IsStationaryMachine(GetMachineTrainIndex(m));
        }

        /// <summary>
        /// Determines whether the specified machine is movable.
        /// </summary>
        /// <returns><c>true</c> if the specified machine is movable; otherwise, <c>false</c>.</returns>
        /// <param name="m">The machine.</param>
        public bool IsMovableMachine(Machine m)
        {
            return IsMovableMachine(GetMachineTrainIndex(m));
        }


        /// <summary>
        /// Sets the next machine.
        /// </summary>
        /// <param name="index">The index of the machine.</param>
        /// <param name="forwards">If set to <c>true</c>, go forwards.</param>
        /// <param name="org_feet">Number of feet.</param>
        public void NextMachine(int index, bool forwards, int org_feet)
        {
            if (index < 0 || index >= machines.Count)
                throw new ArgumentOutOfRangeException();
            bool first = index == 0;
            bool last = index == machines.Count - 1;
            Machine m = machines[index];
            int numMachines = MachineDatabase.Instance.machines.Count;
            // The loop tries each database entry at most once, so it ends even when no entry
            // qualifies. In that case the index comes back to where it started. The feet count is
            // reset before every try because UpdateFeet can change it.
            for (int i = numMachines; --i >= 0; )
            {
                m.TotalFeetpair = org_feet;
                if (forwards)
                {
                    m._machineindex++;
                    if (m._machineindex == numMachines)
                        m._machineindex = 0;
                }
                else
                {
                    if (m._machineindex > 0)
                    {
                        m._machineindex--;
                    }
                    else
                    {
                        m._machineindex = numMachines - 1;
                    }
                }

                m.UpdateFeet();

                // Entries 13 and 14 are always skipped. Machines in the middle need a definition
                // that couples on both sides. Every machine except the first must also have feet.
                if (m._machineindex != 13 &&
                   m._machineindex != 14 &&
                   (first || m.TotalFeetpair != 0) &&
                   (last || first || (m.SubDef(Orientation.Agnostic) != null && m.SubDef(Orientation.Agnostic).Mode == CouplingMode.Both))
                   )
                    break;
            }
        }

        /// <summary>
        /// Sets the next machine background image for Shaft Alignment.
        /// </summary>
        /// <param name="index">The index of the machine.</param>
        /// <param name="forwards">If set to <c>true</c>, go forwards.</param>
        /// <param name="org_feet">Number of feet.</param>
        /// <param name="xk10">If set to <c>true</c>, show <see cref="MachineDatabase.XK10"/> and <see cref="MachineDatabase.XMK10"/> only.</param>
        public void NextMachine_Shaft(int index, bool forwards, int org_feet, bool xk10)
        {
            if (index < 0 || index >= machines.Count)
                throw new ArgumentOutOfRangeException();
            bool first = index == 0;
            bool last = index == machines.Count - 1;
            Machine m = machines[index];
            int numMachines = MachineDatabase.Instance.machines.Count;
            for (int i = numMachines; --i >= 0; )
            {
                m.TotalFeetpair = org_feet;
                if (forwards)
                {
                    m._machineindex++;
                    if (m._machineindex == numMachines)
                        m._machineindex = 0;
                }
                else
                {
                    if (m._machineindex > 0)
                    {
                        m._machineindex--;
                    }
                    else
                    {
                        m._machineindex = numMachines - 1;
                    }
                }

                m.UpdateFeet();

                // Unlike NextMachine, this does not require the machine to have feet.
                if ((!xk10 || m._machineindex == 10 || m._machineindex == 15) && //ID 10 - XK10, ID 15 - XMK10 (XMK10 not rotated)
                   m._machineindex != 13 && //XMBM-1
                   m._machineindex != 14 && //XMBM-3
                   (first || last || (m.SubDef(Orientation.Agnostic) != null && m.SubDef(Orientation.Agnostic).Mode == CouplingMode.Both))
                   )
                    break;
            }
        }

        /// <summary>
        /// Sets the feet delta distance.
        /// </summary>
        /// <param name="machine">Machine index.</param>
        /// <param name="feet">Feet index.</param>
        /// <param name="distance">Distance value.</param>
        public void SetFeetDeltaDistance(int machine, int feet, double distance)
        {
            this[machine].SetFeet(feet, distance);
        }

        /// <summary>
        /// Adds a measurement at the specific coupling.
        /// </summary>
        /// <param name="coupling">Coupling index.</param>
        /// <param name="comp">Adjustment.</param>
        /// <param name="pairs">The <see cref="UnitPair"/> array.</param>
        /// <param name="method">Measuringmethod.</param>
        public void AddMeasurement(int coupling, MeasurementAdjustment comp, UnitPair[] pairs, Measuringmethod method)
        {
            int highest_id = 0;
            foreach(Machine d in machines)
            {
                foreach(CouplingMeasurement cm in d.measurements)
                {
                    highest_id = Math.Max(highest_id,cm.Id);
                }
            }
            // The new Id is one above the highest Id in the whole train, so LastMeasuredCoupling
            // can find the newest measurement.
            AddMeasurement(coupling, new CouplingMeasurement(highest_id+1, comp, pairs, method));
        }

        /// <summary>
        /// Adds the specified measurement at the specific coupling.
        /// </summary>
        /// <param name="coupling">Coupling index.</param>
        /// <param name="cm">Measurement.</param>
        public void AddMeasurement(int coupling, CouplingMeasurement cm)
        {
            this[coupling].AddMeasurement(cm);
        }

        /// <summary>
        /// Gets the number of machines.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return machines.Count; }
        }

        /// <summary>
        /// Gets the machine at the specified index.
        /// </summary>
        /// <param name="index">Index.</param>
        public Machine this[int index]
        {
            get { return machines[index]; }
        }

        List<Machine> machines = new List<Machine>();

        /// <summary>
        /// Gets a value indicating whether this instance can be added.
        /// </summary>
        /// <value><c>true</c> if this instance can be added; otherwise, <c>false</c>.</value>
        public bool CanAdd
        {
            get
            {
                // A machine can be added only while the last machine couples on both sides. This
                // throws if that machine has no definition.
                if (machines.Count < 2)
                {
                    return true;
                }
                return machines[machines.Count - 1].SubDef(Orientation.Agnostic).Mode == CouplingMode.Both;
            }
        }

        /// <summary>
        /// Determines whether this instance is mirror needed for the specified current machine.
        /// </summary>
        /// <returns><c>true</c> if this instance is mirror needed the specified current machine; otherwise, <c>false</c>.</returns>
        /// <param name="currentMachine">Current machine index.</param>
        public bool isMirrorNeeded(int currentMachine)
        {
            MachineSubDef sub = machines[currentMachine].SubDef(Orientation.Agnostic);
            if (sub == null)
                return false;
            return isMirrorNeeded(currentMachine, sub);
        }

        /// <summary>
        /// Determines whether this instance is mirror needed the specified current machine and the sub definition.
        /// </summary>
        /// <returns><c>true</c> if this instance is mirror needed the specified current machine sub; otherwise, <c>false</c>.</returns>
        /// <param name="currentMachine">Current machine index.</param>
        /// <param name="sub">Sub definition.</param>
        public bool isMirrorNeeded(int currentMachine, MachineSubDef sub)
        {
            Boolean first = (currentMachine == 0);
            Boolean last = (currentMachine == machines.Count - 1);
            // The first machine is mirrored unless it couples only to the right. The last machine
            // is mirrored unless it couples only to the left. A single machine counts as first
            // only.
            return (first && sub.Mode != CouplingMode.Right) || (last && !first && sub.Mode != CouplingMode.Left);
        }

        /// <summary>
        /// Gets the image resource.
        /// </summary>
        /// <returns>The image resource.</returns>
        /// <param name="currentMachine">Current machine index.</param>
        public ImageResource ImageResource(int currentMachine)
        {
            if (currentMachine < 0 || currentMachine >= machines.Count)
                return null;

            MachineSubDef sub = machines[currentMachine].SubDef(Orientation.Agnostic);
            if (sub == null) { return null; }

            return new ImageResource(sub.Resource, isMirrorNeeded(currentMachine, sub));
        }
        /// <summary>
        /// Gets the image resource perspective.
        /// </summary>
        /// <returns>The image resource perspective.</returns>
        /// <param name="currentMachine">Current machine index.</param>
        /// <param name="isSensorLeft">If set to <c>true</c> the sensor(s) is to the left.</param>
        public ImageResource ImageResourcePerspective(int currentMachine, bool isSensorLeft)
        {
            if (currentMachine < 0 || currentMachine >= machines.Count)
                return null;

            MachineSubDef sub = machines[currentMachine].SubDefPerspective(Orientation.Perspective, isSensorLeft);
            if (sub == null) { return null; }

            return new ImageResource(sub.Resource, false);
        }

        /// <summary>
        /// Helper method that returns a new allocated <see cref="Machine"/> obj.<br />
        /// Due to how the MT works internally, its not possible to just call <p g="new Machine(...)"/>
        /// </summary>
        /// <returns>The factory.</returns>
        /// <param name="index">Index.</param>
        /// <param name="feetpair">Feetpair.</param>
        public virtual Machine MachineFactory(int index, int feetpair)
        {
            return new Machine(index, feetpair);
        }

        /// <summary>
        /// Determines whether the specified coupling is measured.
        /// </summary>
        /// <returns><c>true</c> if the specified coupling is measured; otherwise, <c>false</c>.</returns>
        /// <param name="coupling">Coupling index.</param>
        public bool IsMeasured(int coupling)
        {
            return (this[coupling].measurements.Count > 0);
        }

        /// <summary>
        /// Determines whether all distances are set for the data in the specified machine and feet index.<br />
        /// This does not check for value validity.
        /// </summary>
        /// <returns><c>true</c> if all distances are set for the machine; otherwise, <c>false</c>.</returns>
        /// <param name="machine">Machine index.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">machine.</exception>
        public bool AllDistancesSetForMachine(int machine)
        {
            if (machine < 0 || machine >= machines.Count)
            {
                throw new ArgumentOutOfRangeException("machine");
            }
            Machine m = machines[machine];
            double d;
            double t = 0;
            if (m.ActiveFeetpair > 0)
            {
                for (int f = 0; f < m.ActiveFeetpair; f++)
                {
                    // The first foot of the first machine is the origin and needs no delta. The
                    // running total t is not used for the result.
                    if (machine == 0 && f == 0) //first off the foot we don't need a delta value
                        continue;
                    if (m.Values.TryGetValue(f, out d))
                    {
                        t += d;
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the tolerance offset for the specific coupling.
        /// </summary>
        /// <returns>The tolerance offset.</returns>
        /// <param name="coupling">Coupling index.</param>
        public double? GetToleranceOffset(int coupling)
        {
            // Coupling data lives on the left machine of each pair, so only indices 0 to Count - 2
            // are valid.
            if (coupling < 0 || coupling >= Count - 1)
            {
                throw new ArgumentOutOfRangeException("coupling");
            }
            return this[coupling].ToleranceOffset;
        }

        /// <summary>
        /// Sets the tolerance offset.
        /// </summary>
        /// <param name="coupling">Coupling index.</param>
        /// <param name="value">Value of the tolerance offset.</param>
        public void SetToleranceOffset(int coupling, double? value)
        {
            if (coupling < 0 || coupling >= Count - 1)
            {
                throw new ArgumentOutOfRangeException("coupling");
            }
            this[coupling].ToleranceOffset = value;
        }

        /// <summary>
        /// Gets the tolerance angle.
        /// </summary>
        /// <returns>The tolerance angle.</returns>
        /// <param name="coupling">Coupling index.</param>
        public double? GetToleranceAngle(int coupling)
        {
            if (coupling < 0 || coupling >= Count - 1)
            {
                throw new ArgumentOutOfRangeException("coupling");
            }
            return this[coupling].ToleranceAngle;
        }

        /// <summary>
        /// Gets the name of the tolerance.
        /// </summary>
        /// <returns>The name of the tolerance.</returns>
        /// <param name="coupling">Coupling index.</param>
        public string GetToleranceName(int coupling)
        {
            if (coupling < 0 || coupling >= Count - 1)
            {
                throw new ArgumentOutOfRangeException("coupling");
            }
            return this[coupling].ToleranceName;
        }

        /// <summary>
        /// Sets the tolerance angle at the specific coupling.
        /// </summary>
        /// <param name="coupling">Coupling index.</param>
        /// <param name="value">Tolerance value.</param>
        public void SetToleranceAngle(int coupling, double? value)
        {
            if (coupling < 0 || coupling >= Count - 1)
            {
                throw new ArgumentOutOfRangeException("coupling");
            }
            this[coupling].ToleranceAngle = value;
        }

        /// <summary>
        /// Sets the name of the tolerance.
        /// </summary>
        /// <param name="coupling">Coupling index.</param>
        /// <param name="name">Tolerance name.</param>
        public void SetToleranceName(int coupling, string name)
        {
            if (coupling < 0 || coupling >= Count - 1)
            {
                throw new ArgumentOutOfRangeException("coupling");
            }
            this[coupling].ToleranceName = name;
        }

        /// <summary>
        /// Sets the compensation.
        /// </summary>
        /// <param name="coupling">Coupling index.</param>
        /// <param name="kindof">Kind OF compensation.</param>
        /// <param name="value">New <see cref="Measurements.Shaft.ThermalCompensation"/> value.</param>
        public void SetCompensation(int coupling, KindOFCompensation kindof, ThermalCompensation? value)
        {
            if (coupling < 0 || coupling >= Count - 1)
            {
                throw new ArgumentOutOfRangeException("coupling");
            }
            Machine target = this[coupling];
            if (value.HasValue)
            {
                // A null value removes the entry, so the Has…Compensation checks then report it as
                // absent.
                target.Compensation[kindof] = value.Value;               
            }
            else
            {
                target.Compensation.Remove(kindof);
            }
        }


        /// <summary>
        /// Determines whether this coupling has a vertical compensation.
        /// </summary>
        /// <returns><c>true</c> if has vertical compensation the specified coupling; otherwise, <c>false</c>.</returns>
        /// <param name="coupling">Coupling index.</param>
        public bool HasVerticalCompensation(int coupling)
        {
            if (coupling < 0 || coupling >= Count - 1)
            {
                throw new ArgumentOutOfRangeException("coupling");
            }
            ThermalCompensation? m_v = GetCompensation(coupling, KindOFCompensation.Mvertical);
            ThermalCompensation? s_v = GetCompensation(coupling, KindOFCompensation.Svertical);
            return m_v.HasValue || s_v.HasValue;
        }

        /// <summary>
        /// Determines whether this instance has a horizontal compensation.
        /// </summary>
        /// <returns><c>true</c> if this instance has a horizontal compensation; otherwise, <c>false</c>.</returns>
        /// <param name="coupling">Coupling index.</param>
        public bool HasHorizontalCompensation(int coupling)
        {
            if (coupling < 0 || coupling >= Count - 1)
            {
                throw new ArgumentOutOfRangeException("coupling");
            }
            ThermalCompensation? m_v = GetCompensation(coupling, KindOFCompensation.Mhorizontal);
            ThermalCompensation? s_v = GetCompensation(coupling, KindOFCompensation.Shorizontal);
            return m_v.HasValue || s_v.HasValue;
        }

        /// <summary>
        /// Gets the compensation.
        /// </summary>
        /// <returns>The compensation.</returns>
        /// <param name="coupling">Coupling index.</param>
        /// <param name="kindof">Kind of compensation.</param>
        public ThermalCompensation? GetCompensation(int coupling, KindOFCompensation kindof)
        {
            if (coupling < 0 || coupling >= Count - 1)
            {
                throw new ArgumentOutOfRangeException("coupling");
            }

            Machine target = this[coupling];
            if (target.Compensation.ContainsKey(kindof))
            {
                return target.Compensation[kindof];
            }
            return null;
        }

        /// <summary>
        /// Determines whether this instance has temperature.
        /// </summary>
        /// <returns><c>true</c> if this instance has temperature; otherwise, <c>false</c>.</returns>
        public bool HasTemperature
        {
            get
            {
                foreach (Machine m in machines)
                {
                    foreach (CouplingMeasurement cm in m.measurements)
                    {
                        UnitPair[] ups = cm.Pairs;
                        // This returns true as soon as any measurement has a pair. The
                        // temperatures themselves are not checked.
                        for (int i = 0; i < ups.Length; i++)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the minimum temperature.
        /// </summary>
        /// <value>The minimum temperature.</value>
        public double MinTemperature
        {
            get
            {
                // With no readings this returns double.MaxValue, and MaxTemperature returns
                // double.MinValue.
                double t = double.MaxValue;
                foreach (Machine m in machines)
                {
                    foreach (CouplingMeasurement cm in m.measurements)
                    {
                        foreach (UnitPair up in cm.Pairs)
                        {
                            foreach (DetectorValue unit in up)
                            {
                                t = Math.Min(t, unit.temperature);
                            }
                        }
                    }
                }
                return t;
            }
        }

        /// <summary>
        /// Gets the maximum temperature.
        /// </summary>
        /// <value>The maximum temperature.</value>
        public double MaxTemperature
        {
            get
            {
                double t = double.MinValue;
                foreach (Machine m in machines)
                {
                    foreach (CouplingMeasurement cm in m.measurements)
                    {
                        foreach (UnitPair up in cm.Pairs)
                        {
                            foreach (DetectorValue unit in up)
                            {
                                t = Math.Max(t, unit.temperature);
                            }
                        }
                    }
                }
                return t;
            }
        }
        /// <summary>
        /// Add a specified <see cref="Measurements.Shaft.Train.Machine"/> to this train.
        /// </summary>
        /// <param name="machine">Machine.</param>
        public void Add(Machine machine)
        {
            machines.Add(machine);
        }

        /// <summary>
        /// Occurs when references changed.
        /// </summary>
        public event EventHandler ReferencesChanged;

        bool _inhibitReferencesChangedEvent;

        /// <summary>
        /// Gets or sets a value indicating whether the event <see cref="MachineTrain.ReferencesChanged"/> should be suppressed.<br />
        /// When this value is being set to <c>false</c>, the event is immediately raised after the event has been supressed.
        /// </summary>
        /// <value><c>true</c> if inhibit references changed; otherwise, <c>false</c>.</value>
        public bool InhibitReferencesChangedEvent
        {
            get
            {
                return _inhibitReferencesChangedEvent;
            }
            set
            {
                // Turning the inhibit off always raises the event once, with a null sender, even
                // if nothing changed while it was on.
                if (value)
                {
                    _inhibitReferencesChangedEvent = true;
                }
                else
                {
                    _inhibitReferencesChangedEvent = false;
                    if (ReferencesChanged != null)
                        ReferencesChanged(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Creates a <see cref="TrainCalc"/> object which is suited for SoftFoot calculation.
        /// </summary>
        /// <returns>The calc object for soft foot.</returns>
        public TrainCalc PopulateCalcObjectForSoftFoot()
        {
            TrainCalc trainCalc = new TrainCalc();
            AddMachinesAndFeetToCalcObject(trainCalc);
            PopulateSoftFootMeasurements(trainCalc);
            return trainCalc;
        }

        /// <summary>
        /// Creates a <see cref="TrainCalc"/> object which is suited for thermal calculation.
        /// </summary>
        /// <returns>The calc object for thermal.</returns>
        /// <param name="isTrain">Not used.</param>
        public TrainCalc PopulateCalcObjectForThermal(bool isTrain)
        {
            TrainCalc trainCalc = new TrainCalc();
            AddMachinesAndFeetToCalcObject(trainCalc);
            PopulateThermalComp(trainCalc);
            return trainCalc;
        }

        /// <summary>
        /// Creates a <see cref="TrainCalc"/> object which is suited for thermal calculation.
        /// </summary>
        /// <returns>The calc object for thermal with only the stationary or only the movable compensation values.</returns>
        /// <param name="isTrain">Not used.</param>
        /// <param name="isStationary">If true only the stationary compensation values are used, otherwise only the movable ones.</param>
        public TrainCalc PopulateCalcObjectForThermal(bool isTrain, bool isStationary)
        {
            TrainCalc trainCalc = new TrainCalc();
            AddMachinesAndFeetToCalcObject(trainCalc);
            PopulateThermalComp(trainCalc, isStationary);
            return trainCalc;
        }

        /// <summary>
        /// Creates a <see cref="TrainCalc"/> object which is suited for shaft alignment calculation.
        /// </summary>
        /// <returns>The calc object.</returns>
        /// <param name="isTrain">If true, Best Fit Around may be used.</param>
        public TrainCalc PopulateCalcObject(bool isTrain)
        {
            TrainCalc trainCalc = new TrainCalc();
            AddMachinesAndFeetToCalcObject(trainCalc);
            PopulateThermalComp(trainCalc);
            PopulateMeasurements(trainCalc, isTrain);
            SetLockedFeet(trainCalc);
            if (CustomReferenceLinesEnabled)
            {
                trainCalc.BestFit.InitCustomReference(CustomVerticalReferenceLineP1,
                    CustomVerticalReferenceLineP2, CustomHorizontalReferenceLineP1, CustomHorizontalReferenceLineP2);
            }
            // The handler subscribes for as long as the calc object lives. Every call adds another
            // subscription on a new object.
            trainCalc.ReferenceHandler.ReferencesChanged += ReferenceHandler_ReferencesChanged;
            return trainCalc;
        }

        /// <summary>
        /// Creates a <see cref="TrainCoupling"/> object for the specified measurement.
        /// </summary>
        /// <returns>The <see cref="TrainCoupling"/> object.</returns>
        /// <param name="measIndex">Measurement index.</param>
        public TrainCoupling PopulateCalcObject(int measIndex)
        {
            TrainCalc trainCalc = new TrainCalc();
            AddMachinesAndFeetToCalcObject(trainCalc);
            SetSpecificMeasurement(trainCalc, measIndex);
            PopulateThermalComp(trainCalc);
            SetLockedFeet(trainCalc);
            // Only the first coupling is returned, because SetSpecificMeasurement fills only
            // coupling 0.
            return trainCalc.Couplings[0];
        }

        void ReferenceHandler_ReferencesChanged(object sender, EventArgs e)
        {
            if (ReferencesChanged != null && !_inhibitReferencesChangedEvent)
                ReferencesChanged(sender, e);
        }

        /// <summary>
        /// Sets the FS distance of the specified coupling.
        /// </summary>
        /// <param name="coupling">Coupling index.</param>
        /// <param name="distance">Distance value.</param>
        public void SetCouplingFS(int coupling, double distance)
        {
            this[coupling].FS = distance;
        }

        /// <summary>
        /// Sets the SM distance of the specified coupling.
        /// </summary>
        /// <param name="coupling">Coupling index.</param>
        /// <param name="distance">Distance value.</param>
        public void SetCouplingSM(int coupling, double distance)
        {
            this[coupling].SM = distance;
        }

        /// <summary>
        /// Sets the SC distance of the specified coupling.
        /// </summary>
        /// <param name="coupling">Coupling index.</param>
        /// <param name="distance">Distance value.</param>
        public void SetCouplingSC(int coupling, double distance)
        {
            this[coupling].SC = distance;
        }

        /// <summary>
        /// Helper method that adds a new <see cref="Measurements.Shaft.Train.Machine"/> to the MT.
        /// </summary>
        /// <param name="i">Machine index.</param>
        /// <param name="fp">Feetpair index.</param>
        public void AddMachine(int i, int fp)
        {
            Add(MachineFactory(i,fp));
        }

        /// <summary>
        /// Sets the coupling diameter.
        /// </summary>
        /// <param name="index">Coupling index.</param>
        /// <param name="diameter">Encoders diameter value.</param>
        public void SetCouplingDiameter(int index, double diameter)
        {
            this[index].Diameter = diameter;
        }

        /// <summary>
        /// Determines whether this instance has compensation for the specified coupling.
        /// </summary>
        /// <returns><c>true</c> if this instance has compensation for the specified coupling; otherwise, <c>false</c>.</returns>
        /// <param name="coupling">Coupling index.</param>
        public bool HasCompensation(int coupling)
        {
            if (coupling < 0 || coupling >= Count - 1)
            {
                throw new ArgumentOutOfRangeException("coupling");
            }
            return this[coupling].Compensation.Count > 0;
        }

        /// <summary>
        /// Gets the foot contraint.
        /// </summary>
        /// <returns>The foot contraint.</returns>
        /// <param name="i">Machine index.</param>
        /// <param name="f">Feet index.</param>
        public FootConstraint GetFootContraint(int i, int f)
        {
            FootConstraint ret;
            // An unlocked foot yields the default FootConstraint.
            this[i].FootConstraints.TryGetValue(f,out ret);
            return ret;
        }
        /// <summary>
        /// Determines whether the specified machine is locked [with the specified feet].
        /// </summary>
        /// <returns><c>true</c> if the specified machine is locked; otherwise, <c>false</c>.</returns>
        /// <param name="m">Machine index.</param>
        /// <param name="f">Feet index.</param>
        public bool IsLocked(int m, int f)
        {
            FootConstraint fc;
            // A lock means both limits are set and both are zero, which is what SetLock writes.
            if (this[m].FootConstraints.TryGetValue(f, out fc)
                 && fc.hLimit.HasValue && fc.vLimit.HasValue
                 && fc.hLimit.Value == 0 && fc.vLimit.Value == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Determines whether the specified machine has a foot constraint.
        /// </summary>
        /// <returns><c>true</c> if the specified machine has a foot constraint; otherwise, <c>false</c>.</returns>
        /// <param name="m">M.</param>
        /// <param name="f">F.</param>
        public bool HasConstraint(int m, int f)
        {
            return this[m].FootConstraints.ContainsKey(f);
        }

        /// <summary>
        /// Removes a specific machine lock, defined by the machine (index) and the feet index.
        /// </summary>
        /// <param name="machine">Machine index.</param>
        /// <param name="foot">Feet index.</param>
        public void RemoveLock(int machine, int foot)
        {
            this[machine].FootConstraints.Remove(foot);
        }

        /// <summary>
        /// Removes all locks from this instance.
        /// </summary>
        public void RemoveAllLocks()
        {
            foreach (Machine m in machines)
                m.FootConstraints.Clear();
        }

        /// <summary>
        /// Locks the specified foot for the specific machine on index.
        /// </summary>
        /// <param name="machine">Machine index.</param>
        /// <param name="foot">Foot index.</param>
        public void SetLock(int machine, int foot)
        {
            Machine m = this[machine];
            FootConstraint c = new FootConstraint() { hLimit = 0, vLimit = 0};
            m.FootConstraints[foot] = c;
        }

        /// <summary>
        /// Populates a <see cref="TrainCalc"/> with its own <see cref="Measurements.Shaft.Train.Machine"/>-objects.
        /// </summary>
        /// <param name="CalculationObject">TrainCalc to populate.</param>
        private void AddMachinesAndFeetToCalcObject(TrainCalc CalculationObject)
        {
            //We calculate the FS,SM and SC off the stationary side.
            List<double> FS = new List<double>();
            List<double> SM = new List<double>();
            List<double> SC = new List<double>();

            double distanceTotal = 0;
            //Iterate over all  machines
            for (int i = 0; i < Count; i++)
            {
                //Create the new TrainMachine object
                Machine trainMachine = machines[i];
                // The foot distance is kept as a running total across all machines and couplings,
                // so each foot's Distance is measured from the first machine's first foot. When
                // the first machine is movable (sIndex is not zero) the total is subtracted
                // instead of added, so distances grow negative along the row. For example, with
                // sIndex 0 and feet deltas 100 and 200 the feet sit at 0, 100 and 300.
                TrainMachine machine = CalculationObject.AddMachineLast(sIndex);

                //Add the feet of the TrainMachine.
                for (int f = 0; f < trainMachine.ActiveFeetpair; f++)
                {
                    // The first foot of the first machine is the origin, so it adds no delta and
                    // gets Distance 0. A foot whose index is past the last stored delta also keeps
                    // the previous total, so it lands on the same position as the foot before it.
                    if (i == 0 && f == 0)
                    { } //We don't need delta in this case (first machine first feet not at zero?)
                    else if (f > trainMachine.Values.Count - 1)
                    { }
                    else
                    {
                        if (sIndex == 0)
                        {
                            distanceTotal += trainMachine.Feet(f);
                        }
                        else
                        {
                            distanceTotal -= trainMachine.Feet(f);
                        }
                    }
                    TrainFoot foot = machine.AddFoot();
                    foot.Distance = distanceTotal;
                }

                //Calculate intra-machine distances and add them to respective collections
                if (i < Count - 1)
                {
                    //We need to add foot delta on some conditions:
                    //On first machine only if we have FS on the first coupling.
                    //On followers we always add FS.
                    if ((trainMachine.ActiveFeetpair > 0 && i == 0) || i > 0)
                    {
                        // A failure while reading FS ends the machine loop early. The lists FS, SM
                        // and SC are then shorter than the couplings array, and the loop at the
                        // end of this method would throw when it indexes them.
                        try
                        {
                            if (sIndex == 0) //First machine is stationary
                            {
                                distanceTotal += trainMachine.FS;
                            }
                            else //First machine is movable
                            {
                                distanceTotal -= trainMachine.FS;
                            }
                        }
                        catch (Exception)
                        {
                            break;
                        }
                    }
                    // With stationary first, the coupling order is F, then C (that is F plus SC),
                    // then M (that is F plus SM). Example: total 300, SC 50, SM 120 gives F=300,
                    // C=350, M=420. With movable first the order is mirrored. M is the current
                    // total, C is M minus (SM minus SC), and F is M minus SM, so with the same
                    // numbers from 300 you get M=300, C=230, F=180.
                    if (sIndex == 0)
                    {
                        //Stationary first
                        FS.Add(distanceTotal);
                        SC.Add(distanceTotal + trainMachine.SC);
                        distanceTotal += trainMachine.SM;
                        SM.Add(distanceTotal);
                    }
                    else
                    {
                        //Movanle first
                        SM.Add(distanceTotal);
                        SC.Add(distanceTotal - (trainMachine.SM - trainMachine.SC));
                        distanceTotal -= trainMachine.SM;
                        FS.Add(distanceTotal);
                    }
                }
            }
            //Special case, insert a dummy first coupling
            //to satisfy calculationmodel.
            if (machines[0].ActiveFeetpair > 0 || machines[sIndex].ActiveFeetpair == 0)
            {
                if (sIndex == 0) //Stationary first
                {
                    CalculationObject.AddDummyFirstCoupling(sIndex);
                }
                else
                {
                    CalculationObject.AddDummyFirstCouplingPositive(sIndex);
                }
            }

            //Finally, update the created Coupling objects with the distances.
            TrainCoupling[] couplings = CalculationObject.Couplings;
            // The couplings are matched to the FS, SC and SM lists by index i. This needs the
            // couplings array and the three lists to be the same length, and coupling i reads its
            // diameter from machine i.
            for (int i = 0; i < couplings.Length; i++)
            {
                TrainCoupling c = couplings[i];
                c.DistanceS = FS[i];
                c.DistanceC = SC[i];
                c.DistanceM = SM[i];
                if (machines[i].HaveDiameter)
                    c.Diameter = machines[i].Diameter;
            }

        }

        /// <summary>
        /// Marks the locked feet as reference points in the specified <see cref="TrainCalc"/>.
        /// </summary>
        /// <param name="CalculationObject">TrainCalc to update.</param>
        private void SetLockedFeet(TrainCalc CalculationObject)
        {
            for (int m = 0; m < this.Count; m++)
            {
                Machine currentMachine = machines[m];
                // The machine index is checked against the calc object's machine count, and the
                // foot index against that machine's feet count. A foot that has no calc
                // counterpart is skipped rather than throwing.
                if(m<CalculationObject.Machines.Length)
                    for (int i = 0; i < currentMachine.ActiveFeetpair; i++)
                    {
                        FootConstraint fc;
                        if (currentMachine.FootConstraints.TryGetValue(i, out fc) && fc.isLock)
                        {
                            TrainMachine currentCalcMachine = CalculationObject.Machines[m];
                            if (i < currentCalcMachine.Feet.Count)
                            {
                                // A locked foot turns off the custom reference lines on this
                                // train. The change stays after the call. PopulateCalcObject
                                // checks CustomReferenceLinesEnabled only after SetLockedFeet has
                                // run.
                                this.CustomReferenceLinesEnabled = false;
                                currentCalcMachine.Feet[i].IsReferencePoint = true;
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Populates a <see cref="TrainCalc"/> with the temperatur compensation data.
        /// </summary>
        /// <param name="CalculationObject">TrainCalc to populate.</param>
        public void PopulateThermalComp(TrainCalc CalculationObject)
        {
            TrainCoupling[] couplings = CalculationObject.Couplings;
            //We know that sI couplin is the first one.
            TrainCoupling sIcoupling = CalculationObject.Train[0] as TrainCoupling;
            for (int i = 0; i < couplings.Length; i++)
            {
                TrainCoupling calcCoupling = couplings[i];

                //AxisToleranceLimits
                double? AngularLimit = GetToleranceAngle(i);
                double? OffsetLimit = GetToleranceOffset(i);
                AxisToleranceLimits atl = new AxisToleranceLimits(
                    AngularLimit.HasValue ? AngularLimit.Value : 0,
                    OffsetLimit.HasValue ? OffsetLimit.Value : 0);
                calcCoupling.Tolerances.Tolerances = atl;
                calcCoupling.Tolerances.Enabled = AngularLimit.HasValue || OffsetLimit.HasValue;

                //Compensations
                ThermalCompensation? mv = GetCompensation(i, KindOFCompensation.Mvertical);
                ThermalCompensation? sv = GetCompensation(i, KindOFCompensation.Svertical);
                ThermalCompensation? mh = GetCompensation(i, KindOFCompensation.Mhorizontal);
                ThermalCompensation? sh = GetCompensation(i, KindOFCompensation.Shorizontal);
                double slope = 0, offset = 0;
                // Movable and stationary terms are combined with opposite offset signs: slope =
                // -(mAngle + sAngle) and offset = sOffset - mOffset. Example: m angle 0.1, offset
                // 0.2 and s angle 0.05, offset 0.3 give slope -0.15 and offset 0.1.
                if (mv.HasValue)
                {
                    slope = -mv.Value.Angle;
                    offset = -mv.Value.Offset;
                }
                if (sv.HasValue)
                {
                    slope -= sv.Value.Angle;
                    offset += sv.Value.Offset;
                }
                calcCoupling.ThermalCompensation.VerticalAngle = slope;
                calcCoupling.ThermalCompensation.VerticalOffset = offset;
                // When the stationary machine is not first, the negated values are written onto
                // the first coupling. The offset is moved along the slope by the C distance
                // between the two couplings. Example: slope 0.01, offset 0.1 and a C distance of
                // 200 give -0.1 - 2 = -2.1. With more than one coupling, each pass of the loop
                // overwrites these values, so only the last coupling's values remain.
                if (sIndex != 0 && sIcoupling != null)
                {
                    sIcoupling.ThermalCompensation.VerticalAngle = -slope;
                    sIcoupling.ThermalCompensation.VerticalOffset = -offset - (slope * (calcCoupling.DistanceC - sIcoupling.DistanceC));
                }
                // Both values are reset so that the horizontal result depends only on the
                // horizontal compensations.
                slope = offset = 0;
                if (mh.HasValue)
                {
                    slope = -mh.Value.Angle;
                    offset = -mh.Value.Offset;
                }
                if (sh.HasValue)
                {
                    slope -= sh.Value.Angle;
                    offset += sh.Value.Offset;
                }
                calcCoupling.ThermalCompensation.HorizontalAngle = slope;
                calcCoupling.ThermalCompensation.HorizontalOffset = offset;
                if (sIndex != 0 && sIcoupling != null)
                {
                    sIcoupling.ThermalCompensation.HorizontalAngle = -slope;
                    sIcoupling.ThermalCompensation.HorizontalOffset = -offset - (slope * (calcCoupling.DistanceC - sIcoupling.DistanceC));
                }
            }
        }

        /// <summary>
        /// Populates a <see cref="TrainCalc"/> with the temperatur compensation data.
        /// </summary>
        /// <param name="CalculationObject">TrainCalc to populate.</param>
        /// <param name="stationary">If true only the stationary compensation values are used, otherwise only the movable ones.</param>
        public void PopulateThermalComp(TrainCalc CalculationObject, bool stationary)
        {
            TrainCoupling[] couplings = CalculationObject.Couplings;
            //We know that sI couplin is the first one.
            TrainCoupling sIcoupling = CalculationObject.Train[0] as TrainCoupling;
            for (int i = 0; i < couplings.Length; i++)
            {
                TrainCoupling calcCoupling = couplings[i];

                //AxisToleranceLimits
                double? AngularLimit = GetToleranceAngle(i);
                double? OffsetLimit = GetToleranceOffset(i);
                AxisToleranceLimits atl = new AxisToleranceLimits(
                    AngularLimit.HasValue ? AngularLimit.Value : 0,
                    OffsetLimit.HasValue ? OffsetLimit.Value : 0);
                calcCoupling.Tolerances.Tolerances = atl;
                calcCoupling.Tolerances.Enabled = AngularLimit.HasValue || OffsetLimit.HasValue;

                //Compensations
                ThermalCompensation? mv = stationary ? null : GetCompensation(i, KindOFCompensation.Mvertical);
                ThermalCompensation? sv = stationary ? GetCompensation(i, KindOFCompensation.Svertical) : null;
                ThermalCompensation? mh = stationary ? null : GetCompensation(i, KindOFCompensation.Mhorizontal);
                ThermalCompensation? sh = stationary ? GetCompensation(i, KindOFCompensation.Shorizontal) : null;
                double slope = 0, offset = 0;
                if (mv.HasValue)
                {
                    slope = -mv.Value.Angle;
                    offset = -mv.Value.Offset;
                }
                if (sv.HasValue)
                {
                    slope -= sv.Value.Angle;
                    offset += sv.Value.Offset;
                }
                calcCoupling.ThermalCompensation.VerticalAngle = slope;
                calcCoupling.ThermalCompensation.VerticalOffset = offset;
                if (sIndex != 0 && sIcoupling != null)
                {
                    sIcoupling.ThermalCompensation.VerticalAngle = -slope;
                    // This overload adds the slope term where the two-sided overload subtracts it.
                    // Example: slope 0.01, offset 0.1 and a C distance of 200 give -0.1 + 2 = 1.9.
                    sIcoupling.ThermalCompensation.VerticalOffset = -offset + (slope * (calcCoupling.DistanceC - sIcoupling.DistanceC));
                }
                slope = offset = 0;
                if (mh.HasValue)
                {
                    slope = -mh.Value.Angle;
                    offset = -mh.Value.Offset;
                }
                if (sh.HasValue)
                {
                    slope -= sh.Value.Angle;
                    offset += sh.Value.Offset;
                }
                calcCoupling.ThermalCompensation.HorizontalAngle = slope;
                calcCoupling.ThermalCompensation.HorizontalOffset = offset;
                if (sIndex != 0 && sIcoupling != null)
                {
                    sIcoupling.ThermalCompensation.HorizontalAngle = -slope;
                    sIcoupling.ThermalCompensation.HorizontalOffset = -offset + (slope * (calcCoupling.DistanceC - sIcoupling.DistanceC));
                }
            }
        }


        /// <summary>
        /// Populates a <see cref="TrainCalc"/> with its own <see cref="CouplingMeasurement"/>-objects.
        /// </summary>
        /// <param name="CalculationObject">TrainCalc to populate.</param>
        /// <param name="isTrain">If true, Best Fit Around may be used.</param>
        public void PopulateMeasurements(TrainCalc CalculationObject, bool isTrain)
        {
            TrainCoupling[] couplings = CalculationObject.Couplings;

            //Clear the CalculationObject from stale data.
            foreach (TrainCoupling c in couplings)
            {
                c.MeasureOffsetAngle.ClearAll();
            }

            // SortedList orders the measurements using CouplingMeasurement's own comparison, so
            // they are processed in that order, not in the order of the machines. Add throws if
            // two measurements compare as equal. Only measurements with more than two unit pairs
            // are used, which leaves out soft-foot measurements with a single pair.
            SortedList<CouplingMeasurement, int> matchedMeasurements = new SortedList<CouplingMeasurement, int>();
            for (int i = 0; i < couplings.Length; i++)
            {
                foreach (CouplingMeasurement cm in (machines[i].measurements))
                {
                    if (cm.Pairs.Length > 2)
                        matchedMeasurements.Add(cm, i);
                }
            }

            //Is there any need to use Best Fit Around?
            bool useBestFitAround = !HasMachineWithoutFeet & isTrain;

            foreach (KeyValuePair<CouplingMeasurement, int> kvp in matchedMeasurements)
            {
                int machineIndex = kvp.Value;
                TrainCoupling calcCoupling = couplings[machineIndex];
                UnitPair[] ups = kvp.Key.Pairs;

                // The flag can only go from true to false. Measurements processed before the first
                // adjusted one have already run BestFitAroundAverage.
                if (kvp.Key.Adjustment != MeasurementAdjustment.NoAdjustment)
                    useBestFitAround = false;
                // In a mirrored train the adjustment is always to the left, whatever was recorded.
                // The calculation result is mirrored to match.
                if (sIndex > 0)
                    calcCoupling.Adjustment = MeasurementAdjustment.AdjustmentToTheLeft;
                else
                    calcCoupling.Adjustment = kvp.Key.Adjustment;
                // The coupling is cleared for every measurement, so the last measurement in sorted
                // order for a coupling is the one that stays.
                calcCoupling.MeasureOffsetAngle.ClearAll();
                // This reads ups[0], which assumes at least one pair. The filter above guarantees
                // that here.
                calcCoupling.MeasureOffsetAngle.PsdFixtureOffset = ups[0].SUnit.PsdFixtureOffset;
                calcCoupling.MeasureOffsetAngle.MirrorResult = this.sIndex != 0;

                ShaftAlignmentMeasurementPoint[] measurements = new ShaftAlignmentMeasurementPoint[ups.Length];
                int j = 0;
                foreach (UnitPair up in ups)
                {
                    measurements[j++] = ShaftPointFromUnitPair(up);
                }
                calcCoupling.MeasureOffsetAngle.AddMeasurementPoint(measurements);
                if (useBestFitAround)
                    CalculationObject.BestFit.BestFitAroundAverage();
            }
            //While we're at it, set any manual position if we have any.
            if (this.machines[0].ManualPosition != null)
            {
                couplings[0].MeasureOffsetAngle.ManualPosition = this.machines[0].ManualPosition;
            }
        }

        /// <summary>
        /// Sets the TrainCalc to centre on given couplingmeasurement.
        /// </summary>
        /// <param name="CalculationObject">Calculation object.</param>
        /// <param name="measIndex">Measurement index.</param>
        private bool SetSpecificMeasurement(TrainCalc CalculationObject, int measIndex)
        {
            // Only measurements on the first machine and its first coupling are taken into
            // account. measIndex counts only the measurements with more than two pairs.
            TrainCoupling c = CalculationObject.Couplings[0];
            c.MeasureOffsetAngle.ClearAll();
            List<CouplingMeasurement> matchedMeasurements = new List<CouplingMeasurement>();

            foreach (CouplingMeasurement cm in (machines[0].measurements))
            {
                if (cm.Pairs.Length > 2)
                    matchedMeasurements.Add(cm);
            }

            // If the index is out of range, the method returns false and leaves the coupling
            // cleared with no data.
            if (measIndex < 0 || measIndex > (matchedMeasurements.Count - 1))
                return false;
            CouplingMeasurement coupling = matchedMeasurements[measIndex];

            UnitPair[] ups = coupling.Pairs;

            if (sIndex > 0)
                c.Adjustment = MeasurementAdjustment.AdjustmentToTheLeft;
            else
                c.Adjustment = coupling.Adjustment;
            c.MeasureOffsetAngle.PsdFixtureOffset = ups[0].SUnit.PsdFixtureOffset;
            c.MeasureOffsetAngle.MirrorResult = this.sIndex != 0;
            ShaftAlignmentMeasurementPoint[] measurements = new ShaftAlignmentMeasurementPoint[ups.Length];
            int j = 0;
            foreach (UnitPair up in ups)
            {
                measurements[j++] = ShaftPointFromUnitPair(up);
            }
            c.MeasureOffsetAngle.AddMeasurementPoint(measurements);
            // The coupling angle is refreshed after the points are added, because it depends on
            // them.
            c.UpdateCouplingAngle();
            return true;
        }

        /// <summary>
        /// Deletes the specific measurement.
        /// </summary>
        /// <returns><c>true</c>, if delete was successful, <c>false</c> otherwise.</returns>
        /// <param name="measIndex">Measurement index.</param>
        public bool DeleteSpecificMeasurement(int measIndex)
        {
            List<CouplingMeasurement> matchedMeasurements = new List<CouplingMeasurement>();
            List<CouplingMeasurement> allMeasurements = machines[0].measurements;
            foreach (CouplingMeasurement cm in allMeasurements)
            {
                if (cm.Pairs.Length > 2)
                    matchedMeasurements.Add(cm);
            }
            // The index is the same filtered index that SetSpecificMeasurement and Notes use, so
            // it can differ from the position in the raw list.
            if (measIndex < 0 || measIndex > (matchedMeasurements.Count - 1))
                return false;

            CouplingMeasurement coupling = matchedMeasurements[measIndex];
            return allMeasurements.Remove(coupling);
        }

        /// <summary>
        /// Get the number of measurements done.
        /// </summary>
        /// <value>number of measurements.</value>
        public int NumberOfMeasurements
        {
            get { return this.machines[0].NumberOfMeasurements; }
        }

        /// <summary>
        /// Gets the list of all notes of all measurements.
        /// </summary>
        /// <value>All notes.</value>
        public List<string> Notes
        {
            get
            {
                List<CouplingMeasurement> matchedMeasurements = new List<CouplingMeasurement>();
                List<CouplingMeasurement> allMeasurements = machines[0].measurements;
                List<string> notes = new List<string>();
                foreach (CouplingMeasurement cm in allMeasurements)
                {
                    if (cm.Pairs.Length > 2)
                        matchedMeasurements.Add(cm);
                }
                matchedMeasurements.ForEach(x => notes.Add(x.Note));
                return notes;
            }
        }

        /// <summary>
        /// Saves the given notes to their respective measurements.
        /// </summary>
        /// <param name="notes">Notes to save.</param>
        /// <exception cref="ArgumentException">If the size of given parameter doesnt match that of <see cref="MachineTrain.NumberOfMeasurements"/>.</exception>
        public void SaveNotesToMeasurements(List<string> notes)
        {
            // The notes are matched only to measurements with more than two pairs, in list order.
            // NumberOfMeasurements has to count that same filtered set, or notes[i++] can go out
            // of range or leave some measurements without a note.
            if (notes.Count != this.NumberOfMeasurements) //size missmatch
                throw new ArgumentException("The length of the notes list must equal the number of measurements!");

            List<CouplingMeasurement> allMeasurements = machines[0].measurements;

            int i = 0;
            foreach (CouplingMeasurement cm in allMeasurements)
            {
                if (cm.Pairs.Length > 2)
                    cm.Note = notes[i++];
            }
        }

        /// <summary>
        /// Populates a <see cref="TrainCalc"/> with SoftFoot measurements.
        /// </summary>
        private void PopulateSoftFootMeasurements(TrainCalc CalculationObject)
        {
            TrainCoupling[] couplings = CalculationObject.Couplings;
            
            //Clear the CalculationObject from stale data.
            foreach(TrainCoupling c in couplings)
            {
                c.MeasureOffsetAngle.ClearAll();
            }

            for (int i = 0; i < couplings.Length; i++)
            {
                foreach (CouplingMeasurement cm in (machines[i].measurements))
                {
                    // A soft-foot measurement is a single pair. Its vertical readings become the
                    // Dr values of a manual position, and X and Y are zero. The last single-pair
                    // measurement on each coupling wins.
                    if (cm.Pairs.Length == 1)
                    {
                        TrainCoupling coupling = couplings[i];
                        coupling.MeasureOffsetAngle.PsdFixtureOffset = cm.Pairs[0].SUnit.PsdFixtureOffset;
                        coupling.MeasureOffsetAngle.MirrorResult = this.sIndex != 0;
                        ShaftAlignmentPosition manual = new ShaftAlignmentPosition();
                        manual.MovableX = manual.MovableY = manual.StationaryX = manual.StationaryY = 0;
                        manual.MovableDr = cm.Pairs[0].MUnit.vertical;
                        manual.StationaryDr = cm.Pairs[0].SUnit.vertical;
                        coupling.MeasureOffsetAngle.ManualPosition = manual;
                    }
                }

            }
        }

        /// <summary>
        /// Converts the give <see cref="UnitPair"/> to a <see cref="ShaftAlignmentMeasurementPoint"/>
        /// </summary>
        /// <returns>The <see cref="ShaftAlignmentMeasurementPoint"/></returns>
        /// <param name="p">The <see cref="UnitPair"/> to convert.</param>
        public static ShaftAlignmentMeasurementPoint ShaftPointFromUnitPair(UnitPair p)
        {
            ShaftAlignmentMeasurementPoint sap = new ShaftAlignmentMeasurementPoint();
            sap.Stationary = new ShaftPoint();
            sap.Movable = new ShaftPoint();

            sap.Stationary.Angle = p.SUnit.angle;
            sap.Stationary.PsdY = p.SUnit.vertical;
            sap.Stationary.Temperature = p.SUnit.temperature;
            
            sap.Movable.Angle = p.MUnit.angle;
            sap.Movable.PsdY = p.MUnit.vertical;
            sap.Movable.Temperature = p.MUnit.temperature;
            return sap;
        }

        /// <summary>
        /// Sets the manual position (<see cref="Machine.ManualPosition"/>) for the specified machine.
        /// </summary>
        /// <param name="index">Machine index.</param>
        /// <param name="ManualPosition">Value to set.</param>
        public void SetManualPosition(int index, ShaftAlignmentPosition? ManualPosition)
        {
            this.machines[index].ManualPosition = ManualPosition;
        }

        /// <summary>
        /// Update the tolerances for only the specified coupling and calculation object.
        /// </summary>
        /// <param name="i">Coupling index.</param>
        /// <param name="trainCalc">TrainCalc.</param>
        public void UpdateTolerance(int i, TrainCalc trainCalc)
        {
            TrainCoupling calcCoupling = trainCalc.Couplings[i];

            double? AngularLimit = GetToleranceAngle(i);
            double? OffsetLimit = GetToleranceOffset(i);
            AxisToleranceLimits atl = new AxisToleranceLimits(
                AngularLimit.HasValue ? AngularLimit.Value : 0,
                OffsetLimit.HasValue ? OffsetLimit.Value : 0);
            calcCoupling.Tolerances.Tolerances = atl;
            calcCoupling.Tolerances.Enabled = AngularLimit.HasValue || OffsetLimit.HasValue;
        }

        /// <summary>
        /// Mirrors the setup. Only valid if there are only 2 machines.
        /// </summary>
        public void MirrorSetup()
        {
            // Mirroring is supported only for exactly two machines. Any other count does nothing.
            if (this.machines.Count != 2)
                return;

            Machine sIMachine = machines[0];
            Machine movableMachine = machines[1];

            // The tolerances move to the machine that will be first, because tolerances are read
            // from the coupling's machine at index 0.
            movableMachine.ToleranceOffset = sIMachine.ToleranceOffset;
            movableMachine.ToleranceAngle = sIMachine.ToleranceAngle;

            //Swap the measurements around
            List<CouplingMeasurement> measurementHolder = movableMachine.measurements;
            movableMachine.measurements = sIMachine.measurements;
            sIMachine.measurements = measurementHolder;

            machines[0] = movableMachine;
            machines[1] = sIMachine;

            // sIndex switches between 0 and 1 so that it still points at the stationary machine
            // after the two machines swap places.
            sIndex = 1 - sIndex;

            Dictionary<int, double> newSIDeltaValues = new Dictionary<int, double>();
            Dictionary<int, double> newMovableDeltaValues = new Dictionary<int, double>();
            foreach (KeyValuePair<int, double> deltaValue in sIMachine.Values)
            {
                // Negative keys are the special distances. -4, -2 and -1 stay on the old
                // stationary machine's list, which now belongs to the machine placed first. -3
                // becomes foot 0 on the other machine. A foot key k maps to TotalFeetpair - k, so
                // with 4 feet, key 1 becomes 3.
                switch (deltaValue.Key)
                {
                    case -4: //SF1-M is mapped.
                    case -2: //FS is mapped to FS
                    case -1: //We dont need to move this SF-SF
                        newSIDeltaValues.Add(deltaValue.Key, deltaValue.Value);
                        break;
                    case -3: //M-SF1 set SM
                        newMovableDeltaValues.Add(0, deltaValue.Value);
                        break;
                    default: //Feet Maps to inverted Feet
                        newMovableDeltaValues.Add(sIMachine.TotalFeetpair - deltaValue.Key, deltaValue.Value);
                        break;
                }
            }

            //Assign all the delta values of movable to the stationary
            foreach (KeyValuePair<int, double> deltaValue in movableMachine.Values)
            {
                // Negative keys on the movable machine are dropped. Key 0 becomes the special -3,
                // and foot keys are reversed with the same TotalFeetpair - k rule. Add throws if
                // two entries map to the same key.
                if (deltaValue.Key == 0)
                    newSIDeltaValues.Add(-3, deltaValue.Value);
                else if (deltaValue.Key > 0)
                    newSIDeltaValues.Add(movableMachine.TotalFeetpair - deltaValue.Key, deltaValue.Value);
            }

            movableMachine.Values = newSIDeltaValues;
            sIMachine.Values = newMovableDeltaValues;

            Dictionary<int, FootConstraint> SIFC = new Dictionary<int, FootConstraint>();
            foreach (KeyValuePair<int, FootConstraint> f in movableMachine.FootConstraints)
            {
                // Lock indices are zero-based foot positions, so they reverse as TotalFeetpair - k
                // - 1. With 4 feet, foot 0 becomes foot 3.
                SIFC.Add(movableMachine.TotalFeetpair - f.Key - 1, f.Value);
            }
            movableMachine.FootConstraints = SIFC;

            Dictionary<int, FootConstraint> MVFC = new Dictionary<int, FootConstraint>();
            foreach (KeyValuePair<int, FootConstraint> f in sIMachine.FootConstraints)
            {
                MVFC.Add(sIMachine.TotalFeetpair - f.Key - 1, f.Value);
            }
            sIMachine.FootConstraints = MVFC;

            // All compensation ends up on the machine now at index 0, because compensation is read
            // per coupling from that machine. Only the old first machine's entries are copied,
            // with M and S swapped. Entries on the other machine are discarded.
            movableMachine.Compensation.Clear();
            foreach (KeyValuePair<KindOFCompensation, ThermalCompensation> c in sIMachine.Compensation)
            {
                switch (c.Key)
                {
                    case KindOFCompensation.Mhorizontal:
                        movableMachine.Compensation.Add(KindOFCompensation.Shorizontal, c.Value);
                        break;
                    case KindOFCompensation.Mvertical:
                        movableMachine.Compensation.Add(KindOFCompensation.Svertical, c.Value);
                        break;
                    case KindOFCompensation.Shorizontal:
                        movableMachine.Compensation.Add(KindOFCompensation.Mhorizontal, c.Value);
                        break;
                    case KindOFCompensation.Svertical:
                        movableMachine.Compensation.Add(KindOFCompensation.Mvertical, c.Value);
                        break;
                }
            }
            sIMachine.Compensation.Clear();
        }

        /// <summary>
        /// Gets a <see cref="List{T}"/> of unqiue Detectorserial-numbers on the <see cref="MachineTrain"/>.
        /// </summary>
        /// <value>The detector serials.</value>
        public List<int> DetectorSerials
        {
            get
            {
                //List all measurements
                List<int> serials = new List<int>(2);
                foreach (Machine m in machines)
                {
                    foreach (CouplingMeasurement match in m.measurements)
                    {
                        foreach (UnitPair up in match.Pairs)
                        {
                            foreach (DetectorValue dv in up)
                            {
                                int serial = dv.serialNumber;
                                if (!serials.Contains(serial))
                                    serials.Add(serial);
                            }
                        }
                    }
                }
                return serials;
            }
        }

        /// <summary>
        /// Helper method for getting the label for a specific feet distance.
        /// </summary>
        /// <returns>The feet distance label.</returns>
        /// <param name="mi">Machine index.</param>
        /// <param name="di">Feet (distance) index.</param>
        public string GetFeetDistanceLabel(int mi, int di)
        {
            // Only machine indices 0 and 1 are supported. A negative index gets past this check
            // and fails on the list access instead.
            if (mi > 1)
                throw new ArgumentOutOfRangeException("mi", "0 < mi < 1");
            Machine m = Machines[mi];
            bool isS = GetStationaryMachine().Equals(m);
            string ret;
            //true, stationary, 1strow
            if (isS && mi == 0)
            {
                if (di == m.ActiveFeetpair - 1) //last row of feet, S-side
                {
                    ret = "SF" + (di + 1).ToString() + " - S";
                }
                else
                {
                    ret = "SF" + (di + 1).ToString() + " - SF" + (di + 2).ToString();
                }
            }
            else if (!isS && mi == 1)
            {//false, mv, 1strow
                if (di == 0) //M-side
                {
                    ret = "M - MF1";
                }
                else
                {
                    ret = "MF" + (di).ToString() + " - MF" + (di + 1).ToString();
                }
            }
            else if (!isS && mi == 0)
            {//false, mv, 2ndrow
                if (di == m.ActiveFeetpair - 1) //last row of feet, S-side
                {
                    ret = "MF" + (di + 1).ToString() + " - M";
                }
                else
                {
                    ret = "MF" + (di + 1).ToString() + " - MF" + (di + 2).ToString();
                }
            }
            else if (isS && mi == 1)
            {
                if (di == 0) //M-side
                {
                    ret = "S - SF1";
                }
                else
                {
                    ret = "SF" + (di).ToString() + " - SF" + (di + 1).ToString();
                }
            }
            else
            {
                ret = "";
            }

            return ret;
        }

        /// <summary>
        /// Gets the feet distance.
        /// </summary>
        /// <returns>The feet distance.</returns>
        /// <param name="mi">Machine index.</param>
        /// <param name="di">Feet index.</param>
        public double? GetFeetDistance(int mi, int di)
        {
            if (mi > 1)
                throw new ArgumentOutOfRangeException("mi", "0 < mi < 1");

            Machine m = Machines[mi];

            // For the first machine, the last index returns FS, and any other di returns the delta
            // of the next foot (di + 1), because foot 0 has no delta. It returns null when FS is
            // not set.
            if (mi == 0)
            {
                if (di == m.ActiveFeetpair - 1)
                {
                    if (m.HaveFS)
                        return (m.FS);
                    else
                        return null;
                }
                else
                    return (m.Feet(di + 1));
            }
            else if (mi == 1)
            {
                return (m.Feet(di));
            }
            else
                return null;

        }
    }
}
