/*
 * Scores how well pairs of overlapping point grids agree, giving one number that an optimiser can
 * minimise. Entries A and B at the same list position are compared cell by cell over CircleCount
 * rows and OverlapNumber columns, and each pair yields one error grid. The array overload first
 * writes the given constants into the plane coefficients reached through the B grids, then scores
 * with weight 1 and power 2. Update therefore runs before any error is computed from those grids.
 */
using System;
using System.Collections.Generic;
namespace Measurements.FlangeFlatness {
	public class FigureOfMeritFunction {
		List<FlangePoint[,]> _overlappersA;
		List<FlangePoint[,]> _overlappersB;
		FlangeConfig _config;
		public FigureOfMeritFunction ( List<FlangePoint[,]> overlappersA, List<FlangePoint[,]> overlappersB, FlangeConfig config ) {
			if ( overlappersA.Count != overlappersB.Count )
				throw new Exception("Overlap lists must be of equal length!");
			_overlappersA = overlappersA;
			_overlappersB = overlappersB;
			_config = config;
		}
		/// <summary>
		/// Each grid cell holds A minus B, or 0 where either point's record is flagged to be
		/// skipped. The largest absolute difference is searched on the raw differences, skipped
		/// cells included, and that cell is then multiplied by badPointWeight, so 0 removes one
		/// outlier per grid and 1 keeps it.
		/// </summary>
		public List<double[,]> CalcAllOverlapErrors ( double badPointWeight ) {
			var errorMatrices = new List<double[,]>();
			for ( int n = 0; n < _overlappersA.Count; n += 1 ) {
				double[,] grid = new double[_config.CircleCount, _config.OverlapNumber];
				var overlapperA = _overlappersA[n];
				var overlapperB = _overlappersB[n];
				double tempBestError = 0;
				int badPointCircleIndex = -1, badPointDataPointPosition = -1;
				for ( int i = 0; i < _config.CircleCount; i += 1 ) {
					for ( int j = 0; j < _config.OverlapNumber; j += 1 ) {
						var error = overlapperA[i, j].Value - overlapperB[i, j].Value;
						bool skip = ( overlapperA[i, j].Record.SkipInSplicing || overlapperB[i, j].Record.SkipInSplicing );
						grid[i, j] = ( skip ) ? 0 : error;
						// Strict greater-than keeps the first cell found on a tie; a grid of
						// all-zero differences leaves both indices at -1, so no cell is weighted.
						if ( Math.Abs ( error ) > Math.Abs ( tempBestError ) ) {
							tempBestError = error;
							badPointCircleIndex = i;
							badPointDataPointPosition = j;
						}
					}
				}
				if ( badPointCircleIndex > -1 && badPointDataPointPosition > -1 )
					grid[badPointCircleIndex, badPointDataPointPosition] *= badPointWeight;
				errorMatrices.Add ( grid );
			}
			return errorMatrices;
		}
		public double FigureOfMerit ( double[] constants ) {
			Update ( constants );
			return FigureOfMerit ( 1, 2 );
		}
		/// <summary>
		/// Takes the power-norm of each grid, then the root mean square of those norms. Example
		/// with power 2 and two grids whose norms are 3 and 4: sqrt((9 + 16) / 2) ≈ 3.54. A weight
		/// outside [0, 1] throws.
		/// </summary>
		public double FigureOfMerit ( double badPointWeight, double power) {
			if ( badPointWeight < 0 || badPointWeight > 1 )
				throw new ArgumentOutOfRangeException ( "badPointWeight must be in the interval [0,1]." );
			var errorMatrices = CalcAllOverlapErrors ( badPointWeight );
			double mean = 0;
			for ( int n = 0; n < errorMatrices.Count; n += 1 ) {
				double summation = 0;
				var grid = errorMatrices[n];
				for ( int i = 0; i < _config.CircleCount; i += 1 )
					for ( int j = 0; j < _config.OverlapNumber; j += 1 ) {
						double error = grid[i, j];
						summation += Math.Pow ( Math.Abs ( error ), power );
					}
				summation = Math.Pow ( summation, 1 / power );
				mean += Math.Pow ( Math.Abs ( summation ), 2 );
			}
			// Empty overlap lists give 0 / 0 here, which is NaN.
			mean = Math.Pow ( mean / errorMatrices.Count, 0.5 );
			return mean;
		}
		/// <summary>
		/// Takes three constants per plane in left-to-right argument order, and the third is scaled
		/// by 10000. With one overlap pair, the plane reached through B's first grid gets them.
		/// Otherwise sections 1 to NumberOfSections - 1 each take the next three and section 0 is
		/// left as it is, so 4 sections use 9 constants.
		/// </summary>
		private void Update ( double[] constants ) {
			int n = 0;
			double offsetAdjustment = 10000;
			if ( _overlappersA.Count == 1 ) {
				_overlappersB[0][0, 0].ReferenceHandler.SetPlaneCoefficientsNormalized ( constants[n++], constants[n++], offsetAdjustment * constants[n++] );
			}
			else {
				for ( int i = 1; i < _config.NumberOfSections; i += 1 ) {
					_overlappersB[i][0, 0].ReferenceHandler.SetPlaneCoefficientsNormalized ( constants[n++], constants[n++], offsetAdjustment * constants[n++] );
				}
			}
		}
	}
}
