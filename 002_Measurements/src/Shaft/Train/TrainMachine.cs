/*
 * Holds the feet of one machine in a train and keeps the derived calculations current. AddFoot
 * creates a foot bound to this machine and the shared reference handler, stores it, then raises
 * FootAdded with the foot as sender. ResetCache clears each foot's cache and then passes the reset
 * to the next object in the linked list that holds the machine. A reset therefore walks down the
 * train, and only the last object asks the reference handler to recalculate its reference points.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Measurements.Straightness;

namespace Measurements.Shaft.Train
{
    public class TrainMachine : ITrainObject
    {
        List<TrainFoot> _feet = new List<TrainFoot>();

        public event EventHandler FootAdded;

        StraightnessReferenceHandler<TrainFoot> _referenceHandler;

        public ReadOnlyCollection<TrainFoot> Feet
        {
            get { return _feet.AsReadOnly(); }
        }

        public TrainMachine(StraightnessReferenceHandler<TrainFoot> referenceHandler)
        {
            _referenceHandler = referenceHandler;
        }

        public TrainFoot AddFoot()
        {
            var foot = new TrainFoot(this, _referenceHandler);
            _feet.Add(foot);
            OnFootAdded(foot, new EventArgs());
            return foot;
        }

        private void OnFootAdded(TrainFoot foot, EventArgs e)
        {
            if (FootAdded != null)
            {
                FootAdded(foot, e);
            }
        }

        private LinkedListNode<ITrainObject> _node;
        public LinkedListNode<ITrainObject> Node
        {
            get { return _node; }
            set { _node = value; }
        }

        private int _sindex;
        public int Sindex
        {
            get { return _sindex; }
            set { _sindex = value; }
        }

        public void ResetCache()
        {
            foreach (var foot in _feet)
            {
                foot.ResetCache();
            }
            
            // Node must be assigned before ResetCache runs, because it is dereferenced without a
            // null check.
            if (Node.Next != null && Node.Next.Value != null)
            {
                Node.Next.Value.ResetCache();
            }
            else
            {
                _referenceHandler.UpdateReferencePointCalculations();
            }
        }
    }
}
