/*
 * Describes one flatness tolerance standard: a type, a local tolerance, and a table of global
 * tolerances keyed by reference length. It looks up the global value that applies to a given table
 * size. FlatnessTolerance is the table entry and is ordered by ReferenceLength. The constructors
 * chain down to the five-argument form, which creates a one-entry global list; more entries are
 * appended to GlobalToleranceList afterwards.
 */
using YAXLibCE;
using System.Collections.Generic;
using Measurements.Common;
using System;
using System.Linq;

namespace Measurements.Flatness
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    public class FlatnessToleranceIsoDefinition
    {
       public ToleranceType _toleranceType;

       public FlatnessTolerance _localTolerance;
       public List<FlatnessTolerance> _globalToleranceList;

         public ToleranceType ToleranceType
        {
            get
            {
                return _toleranceType;
            }
            set
            {
                _toleranceType = value;
            }
        }

        public FlatnessTolerance LocalTolerance
        {
            get
            {
                return _localTolerance;
            }
            set
            {
                _localTolerance = value;
            }
        }
        public List<FlatnessTolerance> GlobalToleranceList
        {
            get
            {
                return _globalToleranceList;
            }
            set
            {
                _globalToleranceList = value;
            }
        }

        public FlatnessToleranceIsoDefinition():this(ToleranceType.None)
        {}

        /// <summary>
        /// The chained constructor first builds a one-entry list, then this body replaces it with
        /// an empty list and a zero local tolerance, so the parameterless and single-argument forms
        /// have no global entries.
        /// </summary>
        public FlatnessToleranceIsoDefinition(ToleranceType type):this(type, 0)
        {
            ToleranceType = type;
            GlobalToleranceList = new List<FlatnessTolerance>();
            LocalTolerance = new FlatnessTolerance();
        }

        /// <summary>
        /// A single entry with reference length 1e9 makes globValue apply to any table size up to
        /// that length.
        /// </summary>
        public FlatnessToleranceIsoDefinition(ToleranceType type, double globValue):
            this(type, 1e9, globValue)
        {}

        public FlatnessToleranceIsoDefinition(ToleranceType type, double tabSize, double globalValue):
            this(type, tabSize, globalValue, 300, 0)
        { }

        public FlatnessToleranceIsoDefinition(ToleranceType type, double tabSize, double globalValue, double localRefLength, double localValue) 
        {
            ToleranceType = type;
            GlobalToleranceList = new List<FlatnessTolerance>();
            GlobalToleranceList.Add(new FlatnessTolerance(tabSize, globalValue));

            LocalTolerance = new FlatnessTolerance(localRefLength, localValue);
        }

        /// <summary>
        /// The given list and local tolerance are used directly, not copied.
        /// </summary>
        public FlatnessToleranceIsoDefinition(ToleranceType type, List<FlatnessTolerance> globDefList, FlatnessTolerance locDef)
        {
            ToleranceType = type;
            GlobalToleranceList = globDefList;
            LocalTolerance = locDef;
        }


        public double GetValidGlobalTolerance(double width, double height)
        {
            // The smaller side of the table selects the entry; e.g. 1000 by 600 looks up 600.
            return GetValidGlobalTolerance(Math.Min(width, height));
         }

        public double GetValidGlobalTolerance(double tableSize)
        {
            // OrderBy sorts into a new list, so the stored table keeps its order.
            List<FlatnessTolerance> refLengthValues = GlobalToleranceList.OrderBy(x => x.ReferenceLength).ToList();
            
            if(GlobalToleranceList.Count > 0)
            {
                for(int i=0; i < refLengthValues.Count; ++i)
                {
                    // For Custom, the first sorted entry, the one with the smallest reference
                    // length, is returned whatever the table size.
                    if (_toleranceType == ToleranceType.Custom)
                    {
                        return refLengthValues[i].ToleranceValue;
                    }

                    // The first entry whose reference length is at least the table size wins; e.g.
                    // with entries 500, 800, 1250 and 2000, a size of 900 selects 1250.
                    if(tableSize <= refLengthValues[i].ReferenceLength)
                    {
                        return refLengthValues[i].ToleranceValue;
                    }
                }

                // Sizes above every reference length use the largest entry; e.g. 3000 selects
                // 2000.
                return refLengthValues.Last().ToleranceValue;
            }
                // An empty table sets a global limit of 1e9.
                return 1e9;
        }



        public FlatnessToleranceIsoDefinition Copy()
        {
            // The list and local tolerance are copied, so edits to the copy do not reach the source.
            return new FlatnessToleranceIsoDefinition(ToleranceType,GlobalToleranceList.Select(x => x.Copy()).ToList(), LocalTolerance.Copy());
        }
    }

    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    public class FlatnessTolerance : IComparable<FlatnessTolerance>
    {
        [YAXSerializableField()]
        [YAXSerializeAs("reference_length")]
        public double ReferenceLength;

        [YAXSerializableField()]
        [YAXSerializeAs("tolerance_value")]
        public double ToleranceValue;


        public FlatnessTolerance():this(0, 0){}
        public FlatnessTolerance(double referenceLength, double toleranceValue)
        {
            ReferenceLength = referenceLength;
            ToleranceValue = toleranceValue;
        }

        /// <summary>
        /// Ordering by ReferenceLength alone lets List.Sort arrange a table ascending; entries with
        /// equal lengths compare as equal.
        /// </summary>
        public int CompareTo(FlatnessTolerance f)
        {
                if (this.ReferenceLength < f.ReferenceLength) return -1;
                else if (this.ReferenceLength > f.ReferenceLength) return 1;
                else return 0;
        }

        public FlatnessTolerance Copy()
        {
            return new FlatnessTolerance(ReferenceLength ,ToleranceValue);
        }

    }

}
