/*
 * Builds a machine train as a linked list in which machines and couplings alternate. It exposes
 * straightness best-fit and statistics over the feet of all machines. TrainPoints wraps this
 * object as the point source for both calculations, and one reference handler is shared by the
 * best-fit and by every coupling and machine created here. Array views of machines, couplings and
 * feet are built lazily and set back to null whenever their lists change, so the next read
 * rebuilds them.
 */
using Measurements.Straightness;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Measurements.Shaft.Train {
    public class TrainCalc {
        private StraightnessBestFit<TrainFoot> _bestFit;
        private StraightnessStatistics<TrainFoot> _statistics;
        private TrainReferenceHandler _referenceHandler;
        private TrainMachine[] _machines;
        private TrainCoupling[] _couplings;
        private TrainFoot[] _feet;
        /// <summary>
        /// Holds train order. The lists below keep insertion order, which differs from train order
        /// once machines are added at the front.
        /// </summary>
        private LinkedList<ITrainObject> _train = new LinkedList<ITrainObject>();
        private List<TrainCoupling> _couplingsList = new List<TrainCoupling>();
        private List<TrainMachine> _machinesList = new List<TrainMachine>();

        /// <summary>
        /// Matches LinkedList AddFirst and AddLast, so one AddMachine body can insert at either
        /// end.
        /// </summary>
        private delegate LinkedListNode<ITrainObject> AddMachineDelegate(ITrainObject value);

        public TrainCalc() {
            var straightnessCalc = new TrainPoints(this);
            _referenceHandler = new TrainReferenceHandler();
            _statistics = new StraightnessStatistics<TrainFoot>(straightnessCalc);
            _bestFit = new StraightnessBestFit<TrainFoot>(straightnessCalc, _referenceHandler);
        }

        #region StraightnessAdapter Members

        public StraightnessBestFit<TrainFoot> BestFit {
            get { return _bestFit; }
        }

        public StraightnessStatistics<TrainFoot> Statistics {
            get { return _statistics; }
        }

        public StraightnessReferenceHandler<TrainFoot> ReferenceHandler {
            get { return _referenceHandler; }
        }
        #endregion

        public TrainMachine AddMachineLast(int sIndex) {
            return AddMachine(_train.AddLast, sIndex);
        }

        public TrainMachine AddMachineFirst(int sIndex) {
            return AddMachine(_train.AddFirst, sIndex);
        }

        /// <summary>
        /// If the train already has objects, a coupling is inserted first through the same call, so
        /// the machine lands outside it. AddLast on [M1] gives [M1, C, M2], and AddFirst gives [M2,
        /// C, M1]. Both objects get their own node, which their neighbour lookups depend on, and
        /// the same sIndex.
        /// </summary>
        private TrainMachine AddMachine(AddMachineDelegate add, int sIndex) {
            LinkedListNode<ITrainObject> curNode;
            if (_train.Count > 0) {
                TrainCoupling coupling = new TrainCoupling(_referenceHandler);
                curNode = add(coupling);
                coupling.Node = curNode;
                coupling.Sindex = sIndex;
                _couplingsList.Add(coupling);
                _couplings = null;
            }

            TrainMachine machine = new TrainMachine(_referenceHandler);
            curNode = add(machine);
            machine.Node = curNode;
            machine.Sindex = sIndex;

            // A foot added later clears the cached Feet array, so it is rebuilt with the new foot.
            machine.FootAdded += new EventHandler(FootAdded);
            _machinesList.Add(machine);
            _machines = null;

            return machine;
        }

        public void FootAdded(object sender, EventArgs e) {
            _feet = null;
        }

        /// <summary>
        /// Ordered as machines were added, not as they sit in the train. Callers share the cached
        /// array until the next add.
        /// </summary>
        public TrainMachine[] Machines {
            get {
                if (_machines == null)
                    _machines = _machinesList.ToArray();
                return _machines;
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException outside 0 to Length - 1, which is every index when
        /// there are no machines.
        /// </summary>
        public TrainMachine GetMachine(int index) {
            if (index < 0 || index > Machines.Length - 1)
                throw new ArgumentOutOfRangeException();

            return Machines[index];
        }

        public TrainCoupling[] Couplings {
            get {
                if (_couplings == null)
                    _couplings = _couplingsList.ToArray();
                return _couplings;
            }
        }

        /// <summary>
        /// Flattens each machine's feet in machine insertion order. The result is cached until a
        /// machine or foot is added or Clear runs.
        /// </summary>
        public TrainFoot[] Feet {
            get {
                if (_feet == null) {
                    List<TrainFoot> feet = new List<TrainFoot>();
                    foreach (TrainMachine machine in _machinesList) {
                        foreach (TrainFoot foot in machine.Feet) {
                            feet.Add(foot);
                        }
                    }
                    _feet = feet.ToArray();
                }
                return _feet;
            }
        }

        /// <summary>
        /// Built fresh on each call. A foot is movable when the reference handler does not mark it
        /// as a reference point, and GetFixedFeet returns the rest, so the two lists together cover
        /// every foot.
        /// </summary>
        public List<TrainFoot> GetMovableFeet() {
            List<TrainFoot> feet = new List<TrainFoot>();
            foreach (TrainMachine machine in _machinesList) {
                foreach (TrainFoot foot in machine.Feet) {
                    if (!foot.IsReferencePoint)
                        feet.Add(foot);
                }
            }
            return feet;
        }

        public List<TrainFoot> GetFixedFeet() {
            List<TrainFoot> feet = new List<TrainFoot>();
            foreach (TrainMachine machine in _machinesList) {
                foreach (TrainFoot foot in machine.Feet) {
                    if (foot.IsReferencePoint)
                        feet.Add(foot);
                }
            }
            return feet;
        }

        public List<TrainFoot> GetMovableFeet(TrainMachine m) {
            List<TrainFoot> feet = new List<TrainFoot>();
            foreach (TrainFoot foot in m.Feet) {
                if (!foot.IsReferencePoint)
                    feet.Add(foot);
            }
            return feet;
        }

        public List<TrainFoot> GetFixedFeet(TrainMachine m) {
            List<TrainFoot> feet = new List<TrainFoot>();
            foreach (TrainFoot foot in m.Feet) {
                if (foot.IsReferencePoint)
                    feet.Add(foot);
            }
            return feet;
        }

        /// <summary>
        /// Indexes Machines with no range check, so an invalid index throws from the array access.
        /// GetFixedFeet(int) behaves the same way.
        /// </summary>
        public List<TrainFoot> GetMovableFeet(int index) {
            List<TrainFoot> feet = new List<TrainFoot>();
            foreach (TrainFoot foot in Machines[index].Feet) {
                if (!foot.IsReferencePoint)
                    feet.Add(foot);
            }
            return feet;
        }

        public List<TrainFoot> GetFixedFeet(int index) {
            List<TrainFoot> feet = new List<TrainFoot>();
            foreach (TrainFoot foot in Machines[index].Feet) {
                if (foot.IsReferencePoint)
                    feet.Add(foot);
            }
            return feet;
        }

        /// <summary>
        /// Returns a new copy on each read, so changing the array leaves the train as it is.
        /// </summary>
        public ITrainObject[] Train {
            get {
                ITrainObject[] array = new ITrainObject[_train.Count];
                _train.CopyTo(array, 0);
                return array;
            }
        }

        /// <summary>
        /// Puts a coupling at the front without adding it to the couplings list, so it appears in
        /// Train but not in Couplings. Its distances -30, -20, -10 keep S before C before M.
        /// </summary>
        public void AddDummyFirstCoupling(int sIndex) {
            TrainCoupling coupling = new TrainCoupling(_referenceHandler);
            LinkedListNode<ITrainObject> curNode = _train.AddFirst(coupling);
            coupling.Node = curNode;
            coupling.Sindex = sIndex;
            coupling.DistanceS = -30;
            coupling.DistanceC = -20;
            coupling.DistanceM = -10;
        }

        /// <summary>
        /// Same as AddDummyFirstCoupling but with distances 10, 20, 30, so DistanceSC is 10 and
        /// DistanceSM is 20.
        /// </summary>
        public void AddDummyFirstCouplingPositive(int sIndex) {
            TrainCoupling coupling = new TrainCoupling(_referenceHandler);
            LinkedListNode<ITrainObject> curNode = _train.AddFirst(coupling);
            coupling.Node = curNode;
            coupling.Sindex = sIndex;
            coupling.DistanceS = 10;
            coupling.DistanceC = 20;
            coupling.DistanceM = 30;
        }

        /// <summary>
        /// Also removes the reference points held by the shared handler.
        /// </summary>
        public void Clear() {
            _train.Clear();
            _couplingsList.Clear();
            _machinesList.Clear();
            _couplings = null;
            _machines = null;
            _feet = null;
            _referenceHandler.ClearReferences();
        }
    }
}
