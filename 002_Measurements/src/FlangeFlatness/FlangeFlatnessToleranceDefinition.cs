/*
 * Stores the tolerance setup for flange flatness: a type with max and min limits for the global
 * check, and a separate type with limits for taper. It is serialised as public fields, and missing
 * elements are ignored on read. The shorter constructors chain down to the five-value one, so the
 * default has type None and all limits 0.
 */
using YAXLibCE;
namespace Measurements.FlangeFlatness {
	[YAXSerializableType ( FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly )]
	public class FlangeFlatnessToleranceDefinition {
		[YAXSerializableField ()]
		[YAXSerializeAs ( "toleranceType" )]
		[YAXOrder ( 10 )]
		[YAXErrorIfMissed ( YAXExceptionTypes.Ignore ) ]
		public FlangeFlatnessToleranceType ToleranceType;
		[YAXSerializableField]
		[YAXSerializeAs ( "taperToleranceType" )]
		[YAXOrder ( 11 )]
		[YAXErrorIfMissed ( YAXExceptionTypes.Ignore )]
		public FlangeFlatnessToleranceType TaperToleranceType;
		[YAXSerializableField ()]
		[YAXSerializeAs ( "globalMaxLimit" )]
		[YAXOrder ( 20 )]
		[YAXErrorIfMissed ( YAXExceptionTypes.Ignore )]
		public double GlobalMaxLimit;
		[YAXSerializableField]
		[YAXSerializeAs ( "globalMinLimit" )]
		[YAXOrder ( 30 )]
		[YAXErrorIfMissed ( YAXExceptionTypes.Ignore )]
		public double GlobalMinLimit;
		[YAXSerializableField]
		[YAXSerializeAs ( "taperMaxLimit" )]
		[YAXOrder ( 40 )]
		[YAXErrorIfMissed ( YAXExceptionTypes.Ignore )]
		public double TaperMaxLimit;
		[YAXSerializableField]
		[YAXSerializeAs ( "taperMinLimit" )]
		[YAXOrder ( 50 )]
		[YAXErrorIfMissed ( YAXExceptionTypes.Ignore )]
		public double TaperMinLimit;
		/// <summary>
		/// Copies all six values, TaperToleranceType included, so the new definition can be changed
		/// without touching the source.
		/// </summary>
		public FlangeFlatnessToleranceDefinition ( FlangeFlatnessToleranceDefinition data) {
			TaperToleranceType = data.TaperToleranceType;
			ToleranceType = data.ToleranceType;
			GlobalMaxLimit = data.GlobalMaxLimit;
			GlobalMinLimit = data.GlobalMinLimit;
			TaperMaxLimit = data.TaperMaxLimit;
			TaperMinLimit = data.TaperMinLimit;
		}
		public FlangeFlatnessToleranceDefinition ( FlangeFlatnessToleranceType type, double globalMax, double globalMin, double taperMax, double taperMin ) {
			ToleranceType = type;
			GlobalMaxLimit = globalMax;
			GlobalMinLimit = globalMin;
			TaperMaxLimit = taperMax;
			TaperMinLimit = taperMin;
		}
		/// <summary>
		/// Leaves both taper limits at 0.
		/// </summary>
		public FlangeFlatnessToleranceDefinition ( FlangeFlatnessToleranceType type, double globalMax, double globalMin ) : this ( type, globalMax, globalMin, 0, 0 ) { }
		public FlangeFlatnessToleranceDefinition () : this ( FlangeFlatnessToleranceType.None, 0, 0 ) { }

		/// <summary>
		/// The check uses TaperToleranceType. With None, or with a NaN taper, it returns true. The
		/// limits are inclusive.
		/// </summary>
		public bool IsWithinTaperTolerance ( double taperValue ) {
			if ( double.IsNaN ( taperValue ) || TaperToleranceType == FlangeFlatnessToleranceType.None )
				return true;
			return ( taperValue <= TaperMaxLimit && taperValue >= TaperMinLimit );
		}
	}
}
