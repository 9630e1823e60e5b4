/*
 * Describes a train element kept in a linked list, with its node, a settable Sindex and a cache
 * reset.
 */
using System.Collections.Generic;

namespace Measurements.Shaft.Train
{
    public interface ITrainObject
    {
        LinkedListNode<ITrainObject> Node { get;  set; }
        void ResetCache();
        int Sindex { get; set; }
    }
}
