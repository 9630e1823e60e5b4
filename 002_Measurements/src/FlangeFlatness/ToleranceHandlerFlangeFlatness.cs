/*
 * Wraps a tolerance definition to check point values against the global limits. The limit
 * properties read and write the wrapped definition directly, so a definition shared with other
 * holders changes for all of them.
 */
using YAXLibCE;
namespace Measurements.FlangeFlatness {
	[YAXSerializableType ( FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly )]
	public class ToleranceHandlerFlangeFlatness {
		public FlangeFlatnessToleranceDefinition ToleranceDefinition;
		public ToleranceHandlerFlangeFlatness () {
			ToleranceDefinition = new FlangeFlatnessToleranceDefinition ( FlangeFlatnessToleranceType.None, 0, 0 );
		}
		public ToleranceHandlerFlangeFlatness ( FlangeFlatnessToleranceDefinition def) {
			ToleranceDefinition = def;
		}
		public double GlobalMaxLimit {
			get { return ToleranceDefinition.GlobalMaxLimit; }
			set { ToleranceDefinition.GlobalMaxLimit = value; }
		}
		public double GlobalMinLimit {
			get { return ToleranceDefinition.GlobalMinLimit; }
			set { ToleranceDefinition.GlobalMinLimit = value; }
		}
		public double TaperMaxLimit {
			get { return ToleranceDefinition.TaperMaxLimit;  }
			set { ToleranceDefinition.TaperMaxLimit = value; }
		}
		public double TaperMinLimit {
			get { return ToleranceDefinition.TaperMinLimit; }
			set { ToleranceDefinition.TaperMinLimit = value; }
		}
		/// <summary>
		/// A NaN value or type None always passes; otherwise the point's Value must lie within the
		/// inclusive min–max range.
		/// </summary>
		public bool IsWithinGlobalTolerance ( FlangePoint point ) {
			if ( double.IsNaN ( point.Value ) || ToleranceDefinition.ToleranceType == FlangeFlatnessToleranceType.None )
				return true;
			return ( point.Value <= ToleranceDefinition.GlobalMaxLimit && point.Value >= ToleranceDefinition.GlobalMinLimit );
		}
	}
}
