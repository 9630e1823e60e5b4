using Measurements.Flatness;
using Measurements.Utilities;
using Measurements.Utilities.Calculations;
using Measurements.Utilities.Calculations.NelderMeadSimplex;
using System;
using System.Collections.Generic;

namespace Measurements.FlangeFlatness
{
    /// <summary>
    /// This class performs splicing on sectioned flange flatness.
    /// </summary>
    public class SectionSplicerNew
    {
        /// <summary>
        /// Holds the sectioned measurement whose sections get their reference planes rewritten in
        /// place by every splicing step; set at the start of each PerformSplicing call.
        /// </summary>
        private SectionedFlangeFlatness _sectFlatness;
        private FlangeConfig _config;
        /// <summary>
        /// Per-seam overlap errors left by the nonlinear regression; stays null when that
        /// regression is not run, which SplicingIsGood treats as a good result.
        /// </summary>
        private List<double[,]> _errorsNonlinear;

        /// <summary>
        /// One signed corner-error sum per seam from AnalyzeAllOverlapRegions; only filled when
        /// there is more than one circle, otherwise CompareToSystematicError returns false.
        /// </summary>
        private double[] worstErrorsPerSplice;


        /// <summary>
        /// Splices all sections into one flatness result. Reference planes are reset first, so the
        /// result never depends on planes left over from an earlier call. The sections list is
        /// modified in place and ends up attached to the returned object.
        /// </summary>
        public FlangeFlatness PerformSplicing(SectionedFlangeFlatness sectFlatness)
        {
            // clear existing reference planes...
            foreach (FlangeSection section in sectFlatness.Sections)
            {
                section.ResetRefPlane();
            }

            this._sectFlatness = sectFlatness;
            this._config = sectFlatness.sectConfig;

            // With several circles the planes are fitted at the outer circle and then tuned
            // against the inner one. With one circle the transverse stitching path is used
            // instead, since there is no second circle to tune against.
            if (_config.CircleCount > 1)
            {
                worstErrorsPerSplice = new double[_config.NumberOfSections];
                // perform analysis for all overlap regions
                worstErrorsPerSplice = AnalyzeAllOverlapRegions();

                // clear existing reference planes...
                foreach (FlangeSection section in _sectFlatness.Sections)
                {
                    // AnalyzeAllOverlapRegions moves section planes while it tests each seam, so
                    // they have to be reset again before the real splicing starts.
                    section.ResetRefPlane();
                }
                // run the initial splicing
                RunFirstSpliceOuterCircle();
                // compute the remaining offset error and erase it
                RemoveOffsetAndSlopeErrorsOuterCircle();
                // run iterations to minimize the error on the inner circle
                MinimizeErrorsInnerCircle();
            }
            else
            {
                FlangeSection firstSection = _sectFlatness.Sections[0];

                // first create the section plane that uses the first point and the last overlap point
                MakeSectionPlane(firstSection);

                // then perform splicing for the rest of the sections using these two planes
                PerformSplicingTransverse();


                // run the big loop that makes iterations and improves the reference planes
                RunSpliceIterationTransverse();

                MinimizeDerivativeErrorOuterCircle();

                RemoveFinalOffsetError();
            }


            // create overlap lists
            List<FlangePoint[,]> overlappersA = new List<FlangePoint[,]>();
            // Seam i pairs the previous-overlap points of section i+1 with the next-overlap points
            // of section i. The last entry closes the ring from the last section back to the
            // first, so both lists hold NumberOfSections entries.
            List<FlangePoint[,]> overlappersB = new List<FlangePoint[,]>();

            // actually fill them with data
            for (int i = 0; i < _config.NumberOfSections - 1; i++)
            {
                FlangeSection nextSection = _sectFlatness.Sections[i + 1];
                FlangeSection section = _sectFlatness.Sections[i];

                overlappersA.Add(nextSection._overlapPointsPrevious); // little omega
                overlappersB.Add(section._overlapPointsNext); // big omega
            }
            // add the last overlap - last to first
            FlangeSection firstSec = _sectFlatness.Sections[0];
            FlangeSection lastSec = _sectFlatness.Sections[_config.NumberOfSections - 1];
            overlappersA.Add(firstSec._overlapPointsPrevious);
            overlappersB.Add(lastSec._overlapPointsNext);

            // create figure of merit function
            FigureOfMeritFunction fm = new FigureOfMeritFunction(overlappersA, overlappersB, _config);
            // Figure of merit for the deterministic splice. It is kept so the regression result
            // further down can be rejected when it scores worse.
            double fmVal = fm.FigureOfMerit(1, 2);


            // Store initial decent reference planes
            List<double[]> referencePlanesFirstGuess = _sectFlatness.ReferencePlaneCoefficients;

            // The regression only runs when each seam has at least 3 overlap points, the minimum
            // that fixes a plane. Point removal needs at least 6, so that 5 or more remain after
            // one point per seam is dropped (for example 2 circles x 3 overlaps = 6).
            if (_config.OverlapNumber * _config.CircleCount >= 3)
            {
                if (_config.OverlapNumber * _config.CircleCount >= 6)
                {
                    // Removal re-splices each seam on subsets of its points, which overwrites the
                    // section planes.
                    RemoveWorstPoints();

                    // because it can be worst after the removal of points, it cannot be the first guess we started with
                    this._sectFlatness.ReferencePlaneCoefficients = referencePlanesFirstGuess;
                }


                _errorsNonlinear = SpliceNonlinearRegression();

                // Same function as before, now scored on the planes the regression left behind. If
                // they are worse, the deterministic splice is restored.
                double fmVal2 = fm.FigureOfMerit(1, 2);
                if (fmVal < fmVal2)
                {
                    this._sectFlatness.ReferencePlaneCoefficients = referencePlanesFirstGuess;
                }
            }

            return ConvertToFull(_sectFlatness);
        }

        /// <summary>
        /// Returns true if results seem trustworthy, false otherwise.
        /// </summary>
        public bool SplicingIsGood
        {
            get
            {
                // When no regression ran there are no error statistics to judge, so the splice is
                // accepted as it is.
                if (_errorsNonlinear == null)
                {
                    return true;
                }

                double meanAbsoluteError = MeanAbsoluteError;
                double medianAbsoluteError = MedianAbsoluteError;
                double worstAbsoluteError = WorstAbsoluteError;
                // This ratio of worst to median error measures how spread out the errors are. A
                // median of zero yields infinity, or NaN when the worst error is also zero; since
                // NaN fails every comparison below, such a splice can only be accepted by the
                // absolute limits.
                double ratio = worstAbsoluteError / medianAbsoluteError;

                // The tiers are checked from strictest to loosest, and the first one that passes
                // accepts the splice. Units follow the measured height values.
                if (meanAbsoluteError < 0.01)
                {
                    return true;
                }
                else if (meanAbsoluteError < 0.03 && worstAbsoluteError < 0.05)
                {
                    return true;
                }

                if (ratio < 3.5 && meanAbsoluteError < 0.07 && worstAbsoluteError < 0.1)
                {
                    return true;
                }

                if (_config.CircleCount == 1)
                {
                    return (ratio < 4.5 && meanAbsoluteError < 0.09 && worstAbsoluteError < 0.14);
                }
                else
                {
                    // With several circles, a splice that fails the tiers above can still be
                    // accepted when its error is spread evenly over all seams, measured by
                    // CompareToSystematicError.
                    return CompareToSystematicError(meanAbsoluteError, worstAbsoluteError);
                }
            }
        }


        private double[] ComputeSortedErrorList()
        {
            if (_errorsNonlinear == null)
            {
                throw new NullReferenceException("Errors from the nonlinear splicing algorithm have not been calculated");
            }

            // Flattens every seam's circle x overlap error grid. The length assumes every array in
            // _errorsNonlinear has exactly CircleCount x OverlapNumber entries.
            int size = _errorsNonlinear.Count * _config.CircleCount * _config.OverlapNumber;

            double[] absError = new double[size];
            int index = 0;
            for (int i = 0; i < _errorsNonlinear.Count; i++)
            {
                for (int j = 0; j < _config.CircleCount; j++)
                {
                    for (int k = 0; k < _config.OverlapNumber; k++)
                    {
                        absError[index++] = Math.Abs(_errorsNonlinear[i][j, k]);
                    }
                }
            }

            Array.Sort(absError);

            return absError;
        }



        public double MeanAbsoluteError
        {
            get
            {
                double[] absError = ComputeSortedErrorList();

                double sum = 0;
                for (int i = 0; i < absError.Length; i++)
                {
                    sum += absError[i];
                }
                // An empty list makes this 0/0, which gives NaN rather than an exception.
                sum /= absError.Length;
                
                return sum;
            }
        }


        public double MedianAbsoluteError
        {
            get
            {
                double[] absError = ComputeSortedErrorList();
                int n = absError.Length;

                // Takes the mean of the two middle values, which is the exact median only for an
                // even count. For odd n it averages the values just below and at the middle. It
                // needs n >= 2; n = 1 reads index -1.
                return 0.5 * (absError[n / 2 - 1] + absError[n / 2]);
            }
        }


        public double WorstAbsoluteError
        {
            get
            {
                double[] absError = ComputeSortedErrorList();

                double worstError = 0;
                // Since the list is sorted, this loop ends on the last element. It returns 0 for
                // an empty list.
                for (int i = 0; i < absError.Length; i++)
                {
                    double tmp = absError[i];
                    if (tmp > worstError)
                    {
                        worstError = tmp;
                    }
                }
                return worstError;
            }
        }


        /// <summary>
        /// Judges whether the per-seam worst errors look like one systematic offset shared by all
        /// seams rather than one bad seam. This is done by comparing their median-like centre with
        /// their spread.
        /// </summary>
        private bool CompareToSystematicError(double meanAbsoluteError, double worstAbsoluteError)
        {
            if (worstErrorsPerSplice == null)
            {
                return false;
            }

            // Sorts the field in place, so later calls see it reordered. The median indexing
            // assumes at least 2 sections.
            Array.Sort(worstErrorsPerSplice);
            double mean = Math.Abs(worstErrorsPerSplice[_config.NumberOfSections / 2 - 1] + worstErrorsPerSplice[_config.NumberOfSections / 2]) / 2;
            double range = Math.Abs(worstErrorsPerSplice[0] - worstErrorsPerSplice[_config.NumberOfSections - 1]);

            // For a small centre value the relative spread is unstable, so 20 x range is used
            // instead. For example, a range of 0.1 gives a ratio of 2.0.
            double ratio = (mean > 0.05) ? (range / mean) : 20 * range;

            bool l1_leq_goodEnough = meanAbsoluteError < 0.15 && worstAbsoluteError < 0.3;

            return (ratio < 3.0 && mean < 0.5 && range < 0.25) && l1_leq_goodEnough;
        }


        /// <summary>
        /// Splices the sections into one flatness measurement.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private FlangeFlatness ConvertToFull(SectionedFlangeFlatness s)
        {
            // Builds the full flange by copying every non-duplicate point. Each overlap point
            // shared with the previous section is taken as the mean of both readings.
            ReferencePlane<FlangePoint> refPlane = new ReferencePlane<FlangePoint>();            

            int numOfCircles = s.sectConfig.CircleCount;
            FlangeFlatness dut = new FlangeFlatness(s.sectConfig);

            FlangeFlatness dutMorePoint = new FlangeFlatness(s.sectConfig);

            for (int circNum = 0; circNum < numOfCircles; circNum++)
            {
                for (int i = 0; i < s.sectConfig.NumberOfSections; i++)
                {
                    FlangeSection section = s.Sections[i];

                    FlangeSection prevSection;

                    if (i == 0)
                    {
                        prevSection = s.Sections[s.sectConfig.NumberOfSections - 1];
                    }
                    else
                    {
                        prevSection = s.Sections[i - 1];
                    }

                    // Points marked as overlap for the next section are skipped, because the next
                    // section supplies the same positions as its previous-overlap points. This way
                    // each flange index is written once.
                    IList<FlangePoint> points = s.Sections[i].PointsRaw;
                    int overlapPointcount = 0;
                    for (int j = 0; j < points.Count; j++)
                    {
                        FlangePoint point = points[j];
                        if (!point.IsOverlapPointForNextSection && point.Circle == circNum)
                        {
                            // Flange point indices are 1-based, while GetPoint takes a 0-based
                            // position.
                            FlangePoint newPoint = dut.GetPoint(point.Circle, point.Index - 1);
                            FlangePoint newPointMorePoints = dutMorePoint.GetPoint(point.Circle, point.Index - 1);

                            if (point.IsMeasured)
                            {
                                newPoint.Record = point.Record.Copy();
                                newPointMorePoints.Record = point.Record.Copy();

                                double val;
                                if (point.IsOverlapPointForPreviousSection && point.MustBeMeasured)
                                {
                                    // Assumes the previous-overlap points of this circle appear in
                                    // PointsRaw in the same order as the columns of the previous
                                    // section's next-overlap array, so the running counter pairs
                                    // the right readings.
                                    FlangePoint point2 = prevSection._overlapPointsNext[circNum, overlapPointcount++];

                                    if (point.Record.SkipInSplicing && point2.Record.SkipInSplicing)
                                    {
                                        // When both readings were dropped as outliers, their flags
                                        // are cleared here and the value is blended with the
                                        // neighbouring points. The neighbour indices wrap around
                                        // the circle, so index 1 uses PointsPerCircle as its minus
                                        // neighbour.
                                        point.Record.SkipInSplicing = point2.Record.SkipInSplicing = false;
                                        
                                        int indexPlus = ((point.Index == _config.PointsPerCircle) ? 1 : point.Index + 1);
                                        int indexMinus = ((point.Index == 1) ? _config.PointsPerCircle : point.Index - 1);
                                        double val2 = s.GetValueFromPoint(point.Circle, indexPlus);
                                        double diff = (s.GetValueFromPoint(point.Circle, indexMinus) + val2) / 2;
                                        // The result is 50% overlap mean and 50% neighbour mean.
                                        // For example, readings 0.2 and 0.4 with neighbours
                                        // averaging 0.1 give 0.5*0.3 + 0.5*0.1 = 0.2.
                                        val = 0.5 * (point.Value + point2.Value) * 0.5 + diff * 0.5;
                                    }
                                    else
                                    {
                                        val = (point.Value + point2.Value) / 2;
                                    }
                                }
                                else
                                {
                                    val = point.Value;
                                }
                                newPoint.Record.ValueY = val;
                                newPointMorePoints.Record.ValueY = val;
                            }
                        }
                    }
                }
            }

            // Only dut is best-fitted. Its levelled values are then copied into dutMorePoint,
            // which keeps the record copies and takes the sections.
            dut.SetBestFit(BestFitMode.ZeroCentered);

            for (int i = 0; i < dut.Points.Count; i++)
            {
                FlangePoint point = dut.Points[i];

                FlangePoint newPoint = dutMorePoint.GetPoint(point.Circle, point.Index - 1);

                // Points that were never measured have no record in the second copy and are left
                // untouched.
                if (newPoint.Record != null)
                {
                    newPoint.Record.ValueY = point.Value;
                }
            }

            dutMorePoint.Sections = s.Sections;

            return dutMorePoint;
        }



        /// <summary>
        /// Chains the planes from section 0 forward. Section 0 keeps its reset plane as the
        /// reference, and each later one is fitted onto the one before it, so errors pile up at the
        /// last-to-first seam.
        /// </summary>
        private void RunFirstSpliceOuterCircle()
        {
            for (int i = 0; i < _config.NumberOfSections - 1; i++)
            {
                FlangeSection prevSection = _sectFlatness.Sections[i];
                FlangeSection thisSection = _sectFlatness.Sections[i + 1];

                SpliceToPreviousSectionOuterCircle(thisSection, prevSection);
            }
        }



        private void SpliceToPreviousSectionOuterCircle(FlangeSection thisSection, FlangeSection previousSection)
        {
            // first - fill out the new planes by fixing them on three points 
            // first get all appropriate coordinates
            FlangePoint largeP1 = thisSection.PointsRaw[_config.CircleCount - 1];
            // The indexing assumes PointsRaw lists overlap points circle-fastest: index
            // CircleCount-1 is the outer circle at the first overlap column, and
            // CircleCount*OverlapNumber-1 is the outer circle at the last column.
            FlangePoint largeP2 = thisSection.PointsRaw[_config.CircleCount * _config.OverlapNumber - 1];
            FlangePoint smallP1 = previousSection._overlapPointsNext[_config.CircleCount - 1, 0];
            FlangePoint smallP2 = previousSection._overlapPointsNext[_config.CircleCount - 1, _config.OverlapNumber - 1];

            // This is the height change that would make this section match the previous one at the
            // two outer overlap points. The third point reuses Z1, so the plane has no extra tilt
            // across the pair.
            double Z1 = -(largeP1.Value - smallP1.Value);
            double Z2 = -(largeP2.Value - smallP2.Value);
            double zOffset = Z1;

            double xP1 = largeP1.X;
            double yP1 = largeP1.Y;
            double xP2 = largeP2.X;
            double yP2 = largeP2.Y;

            PointD dummyPoint = GetDummyPointXY(largeP1, largeP2);
            double xDummyP = dummyPoint.X;
            double yDummyP = dummyPoint.Y;

            thisSection.DiffPlane.SetPlane(xP1, yP1, Z1, xP2, yP2, Z2, xDummyP, yDummyP, zOffset);

            thisSection.AdjustPlane();
        }

        /// <summary>
        /// This method returns the coordinates of a point that basically generates a right triangle 
        /// from three points, so that plane can be adjusted by specifying three points (for m equations 
        /// we need m+1 points to specify the tilted plane in space).
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        private PointD GetDummyPointXY(FlangePoint point1, FlangePoint point2)
        {
            // Places a third point one segment length away from point1, perpendicular to the
            // segment. This makes sure the three points given to SetPlane are never collinear. If
            // the two points coincide, the length is 0 and the third point collapses onto point1.
            double diffY2min1 = (point2.Y - point1.Y);
            double diffX2min1 = (point2.X - point1.X);
            // length of point1 and point2
            double len12 = Math.Sqrt(diffX2min1 * diffX2min1 + diffY2min1 * diffY2min1);
            // look for the angle (h is rotated 90 degrees to the zero angle)
            double angleRad = Math.Atan2(-1 * diffX2min1, diffY2min1);
            // use angle and length to get the dummy point of highest Z coordinate
            double xDummy = point1.X + len12 * Math.Cos(angleRad);
            double yDummy = point1.Y + len12 * Math.Sin(angleRad);

            return new PointD(xDummy, yDummy);
        }




        /// <summary>
        /// This method is called only if there is more than one circle. First it run another splicing so that offset is removed            
        /// </summary>
        private List<double[,]> RemoveOffsetAndSlopeErrorsOuterCircle()
        {
            // Every offset correction below is pinned at the outer-circle last-overlap point of
            // the last section, on the closing seam.
            PointD flangeXYfirstSplicePoint = GetFlangeXYfirstSplicePoint();
            // now recalculate the Z error of the seam
            double zToRemove = CalcRemainingOffsetError();

            CalcOverlapErrors();

            // The offset plane is built from section 1's outer overlap points and then applied to
            // every section from 1 on, so only section 0 keeps its plane.
            FlangeSection lastSection = _sectFlatness.Sections[1]; // the second section will store the ZOffset Plane
            Plane differencePlaneXYZValues = CalcDiffPlaneForOffsetError(lastSection, flangeXYfirstSplicePoint, zToRemove);

            // update all planes DP values in all sections
            for (int i = 1; i < _config.NumberOfSections; i++)
            {
                UpdateReferencePlane(_sectFlatness.Sections[i], differencePlaneXYZValues);
            }

            // now compute the offset and splicing angle again
            zToRemove = CalcRemainingOffsetError();
            CalcOverlapErrors();

            // update the slope
            int maxIterations = 200000;
            int numOfIters = 1;
            // arbitrary large number
            double diffAfterChange = 1000000;
            // Damped fixed-point loop: each pass removes 30% of the remaining slope error at the
            // closing seam using the last section only. The stop check uses the error measured
            // again after the change, not the amount applied.
            while (Math.Abs(diffAfterChange) > 0.001 && numOfIters <= maxIterations)
            {
                // recalculate the Z error of the seam
                diffAfterChange = CalcRemainingSlopeError();

                FlangeSection thisSection = _sectFlatness.Sections[_config.NumberOfSections - 1]; // the final section to store the ZOffset plane
                // A gain below 1 avoids overshoot because the plane does not affect the seam
                // one-to-one. For example, an error of 0.01 applies 0.003.
                double newZerr = diffAfterChange * 0.3;
                Plane differencePlaneXYZvalues2 = CalcDiffPlaneForOffsetError(thisSection, flangeXYfirstSplicePoint, newZerr);
                UpdateReferencePlane(thisSection, differencePlaneXYZvalues2);

                // need to loop by the remianing error not the error that was removed, because
                // effect of the plane on the central overlap will be different
                // the loop will stop once the remaining error is withing tolerance from 0
                diffAfterChange = CalcRemainingSlopeError();

                numOfIters++;
            }

            zToRemove = CalcRemainingOffsetError();
            CalcOverlapErrors();

            // Now we need to split the remaining OffsetError (ZToRemove) between the original splicing (first) and last section
            FlangeSection lastSec = _sectFlatness.Sections[_config.NumberOfSections - 2];
            Plane differencePlaneXYZValues3 = CalcDiffPlaneForOffsetError(lastSec, flangeXYfirstSplicePoint, zToRemove);

            // The same plane is applied to the last two sections, so the offset is spread over the
            // closing seam without reopening the seam between them.
            for (int i = _config.NumberOfSections - 2; i < _config.NumberOfSections; i++)
            {
                UpdateReferencePlane(_sectFlatness.Sections[i], differencePlaneXYZValues3);
            }

            zToRemove = CalcRemainingOffsetError();
            return CalcOverlapErrors();
        }




        /// <summary>
        /// Finds point to use for computing Z error offset at the seam split.
        /// Returns the point in X and Y.
        /// </summary>
        /// <returns></returns>
        private PointD GetFlangeXYfirstSplicePoint()
        {
            // the original splicing (first) is on two Olaps from different sections
            // we need two other such Olaps to anture the dummy splice being made (last second and first)
            FlangePoint flangeFirstSplicePoint = _sectFlatness.Sections[_sectFlatness.sectConfig.NumberOfSections - 1]._overlapPointsNext[_config.CircleCount - 1, _config.OverlapNumber - 1];

            return new PointD(flangeFirstSplicePoint.X, flangeFirstSplicePoint.Y);
        }



        /// <summary>
        /// Returns the overlap errors of every section relative to its previous section.
        /// </summary>
        /// <returns></returns>
        public List<double[,]> CalcOverlapErrors()
        {
            List<double[,]> errorsAll = new List<double[,]>(4);

            for (int i = 0; i < _config.NumberOfSections; i++)
            {
                // This allocation is replaced by CalcOverlapDiffs. Entry i is the seam between
                // section i and the one before it, so entry 0 is the last-to-first closing seam.
                double[,] curErrors = new double[_config.CircleCount, _config.OverlapNumber];
                FlangeSection section = _sectFlatness.Sections[i];
                FlangeSection prevSection;

                // fetch the previous section
                if (i == 0)
                {
                    prevSection = _sectFlatness.Sections[_config.NumberOfSections - 1];
                }
                else
                {
                    prevSection = _sectFlatness.Sections[i - 1];
                }

                curErrors = section.CalcOverlapDiffs(prevSection);

                errorsAll.Add(curErrors);
            }
            return errorsAll;
        }



        /// <summary>
        /// Calcualtes a section plane, which is done using the first point of a section and the first and second olaps. 
        /// This is used in transverse mode, when sections are stiched together one by one.
        /// </summary>
        /// <param name="section"></param>
        private void MakeSectionPlane(FlangeSection section)
        {
            // Uses the outer circle's first raw point and its last next-overlap point; their
            // heights become the plane heights, which levels the section at both ends.
            FlangePoint point1 = section.PointsRaw[_config.CircleCount - 1];
            FlangePoint point2 = section._overlapPointsNext[_config.CircleCount - 1, _config.OverlapNumber - 1];

            double Z1 = point1.Value;
            double Z2 = point2.Value;

            UpdateDifferencePlane(section, point1, point2, Z1, Z2, true);

            section.AdjustPlane();
        }



        /// <summary>
        /// This method performs transverse (stitching mode) splicing of the sections. It takes the first plane
        /// that was made in the method MakeSectionPlane (this one needs to be run first) and 
        /// slices others to that one and thus relative orientations of sections should be good, though not perfect. 
        /// The remaining error will be corrected by the method RunSpliceIterationTransverse.
        /// </summary>
        private void PerformSplicingTransverse()
        {
            for (int i = 0; i < _sectFlatness.Sections.Count - 1; i++)
            {
                FlangeSection prevSection = _sectFlatness.Sections[i];
                FlangeSection thisSection = _sectFlatness.Sections[i + 1];

                SpliceToPreviousSection(thisSection, prevSection);
            }
        }



        /// <summary>
        /// This method iterates the plane to minimize the error on the seam. It uses the method AdjustSectionAngle 
        /// that preserves the splicing so that only the angle at the seam is adjusted.
        /// </summary>
        private List<double[,]> RunSpliceIterationTransverse()
        {
            int maxIterations = 200000;
            int numOfIters = 1;
            // arbitrary large number
            double remainingError = 1000000;
            int numOfSections = _sectFlatness.sectConfig.NumberOfSections;

            // Each pass tilts section 0 by -0.2 x error / section count and then re-chains every
            // later section onto it. The tilt accumulates down the chain, so a small step per
            // section gives stable convergence.
            while (Math.Abs(remainingError) > 0.005 && numOfIters <= maxIterations)
            {
                // recalculate the Z error of the seam
                remainingError = CalcRemainingOffsetError();
                double errorToAdjust = -0.2 * remainingError / numOfSections;
                AdjustSectionAngle(_sectFlatness.Sections[0], errorToAdjust);
                PerformSplicingTransverse();
                numOfIters++;
            }

            return CalcOverlapErrors();
        }



        /// <summary>
        /// PLEASE OBSERVE, that we have a RIGHT oriented Z axis, so that Z1 = Point1.Value - prevPoint1.Value; and 
        /// not Z1 = Point1.Value - prevPoint1.Value;
        /// It also changes depending on the coordinate system the flange is scanned in - so from part final version to version, verify again.
        /// </summary>
        /// <param name="section"></param>
        private void UpdateDifferencePlane(FlangeSection section, FlangePoint point1, FlangePoint point2, double Z1, double Z2, bool removeOffset)
        {
            // angular center of section in radians
            double angleRad = section.SectionCenterAngle * (Math.PI / 180);

            double X1 = point1.X;
            double Y1 = point1.Y;
            double X2 = point2.X;
            double Y2 = point2.Y;

            // Tilt of a plane whose level lines run along the section's centre angle. Dividing by
            // the difference of the two points along that direction fails when that difference is
            // zero, which also covers a 90-degree centre angle where the tangent blows up.
            double A = ((Z2 - Z1) / (Math.Tan(angleRad) * (X1 - X2) - (Y1 - Y2)));
            double B = -A * Math.Tan(angleRad);
            double C = 1.0;
            // With removeOffset, D puts the plane through Z1 at point1. Otherwise only the tilt is
            // applied.
            double D = removeOffset ? (-1.0 * (Z1 + (A * ((Math.Tan(angleRad) * X1) - (Y1))))) : (0);

            section.DiffPlane.setPlaneCoefficients(B, A, C, D);
        }




        /// <summary>
        /// This methods takes the second to last overlap between the first and last section (first and last point in section
        /// list of points) and preserves splicing.
        /// </summary>
        private void SpliceToPreviousSection(FlangeSection thisSection, FlangeSection previousSection)
        {
            // First get the values of Z points at the overlaps
            // This is the outer one, we try to use the second from last one, so that
            // most of the error at the overlap vanishes after the splicing is done
            FlangePoint Point1Sec2 = thisSection.PointsRaw[_config.CircleCount - 1];
            FlangePoint Point2Sec2 = thisSection.PointsRaw[_config.CircleCount * _config.OverlapNumber - 1];

            FlangePoint Point1Sec1 = previousSection._overlapPointsNext[_config.CircleCount - 1, 0];
            FlangePoint Point2Sec1 = previousSection._overlapPointsNext[_config.CircleCount - 1, _config.OverlapNumber - 1];

            // Difference of this section from the previous one at the two outer overlap points.
            // The plane is placed at the previous section's coordinates for the same positions.
            double Z1 = (Point1Sec2.Value - Point1Sec1.Value);
            double Z2 = (Point2Sec2.Value - Point2Sec1.Value);

            // Set the Difference plane
            UpdateDifferencePlane(thisSection, Point1Sec1, Point2Sec1, Z1, Z2, true);
            thisSection.AdjustPlane();
        }



        /// <summary>
        /// This method adjusts the diff plane so that the error is adjusted without loosing the splicing.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="errorToAdjust"></param>
        private void AdjustSectionAngle(FlangeSection section, double errorToAdjust)
        {
            // need to be able to change the error without changing the splicing. 
            UpdateDifferencePlaneForTilt(section, errorToAdjust);
            section.AdjustPlane();
        }



        /// <summary>
        /// This method is used to find a new plane, that has the same coefficients A, B from the error plane 
        /// using the method getSlopeValue (at overlap), but has coefficients C and D adapted so that the difference
        /// between this and the previous plane at the overlap is the ZisSatToAdjust
        /// No units are being used.
        /// </summary>
        /// <param name="section"> </param>
        /// <param name="errorToAdjust"></param>
        private void UpdateDifferencePlaneForTilt(FlangeSection section, double errorToAdjust)
        {
            // angular center of section in radians
            double angleRad = section.SectionCenterAngle * (Math.PI / 180);
            FlangePoint point2 = section._overlapPointsNext[_config.CircleCount - 1, _config.OverlapNumber - 1];
            double X2 = point2.X;
            double Y2 = point2.Y;

            // Tilt only, with D fixed at 0, so the plane is zero along the line through the origin
            // at the section angle and the overlap point moves by errorToAdjust.
            double A = (-errorToAdjust / (Math.Tan(angleRad) * X2 - Y2));
            double B = -A * Math.Tan(angleRad);
            double C = 1.0;
            double D = 0;

            section.DiffPlane.setPlaneCoefficients(B, A, C, D);
        }





        /// <summary>
        /// This method iterates the plane to minimize the slope error on the seam. It uses the method MoveSectionAroundP1P2 
        /// that preserves the splicing so that only the angle at the seam is adjusted.
        /// </summary>
        private double MinimizeDerivativeErrorOuterCircle()
        {
            FlangeSection firstSection = _sectFlatness.Sections[0];
            FlangePoint firstPoint = firstSection._overlapPointsNext[_config.CircleCount - 1, 0];
            FlangePoint secondPoint = firstSection._overlapPointsNext[_config.CircleCount - 1, _config.OverlapNumber - 1];

            FlangeSection lastSection = _sectFlatness.Sections[_sectFlatness.sectConfig.NumberOfSections - 1];
            FlangePoint lastPoint = lastSection.PointsRaw[_config.CircleCount - 1];
            FlangePoint beforeLastPoint = lastSection.PointsRaw[_config.CircleCount * _config.OverlapNumber - 1];

            int maxIterations = 200000;
            int numOfIters = 1;
            // arbitrary large number
            double remainingError = 1000000;

            // Tilts both ends of the ring in turn, each by 30% of the slope error, until the error
            // is at most 0.0005. Each pivot pair keeps that section's own seam intact.
            while (Math.Abs(remainingError) > 0.0005 && numOfIters <= maxIterations)
            {
                // recalculate the Slope error of the seam
                remainingError = CalcRemainingSlopeError();
                double errorPerSection = remainingError * 0.3;
                MoveSectionAroundP1P2(firstSection, firstPoint, secondPoint, errorPerSection);
                MoveSectionAroundP1P2(lastSection, lastPoint, beforeLastPoint, errorPerSection);
                remainingError = CalcRemainingSlopeError();
                numOfIters++;
            }
            CalcOverlapErrors();

            return remainingError;
        }


        /// <summary>
        /// This method removes the offset error at the inner overlap by changing the plane again. 
        /// </summary>
        private List<double[,]> RemoveFinalOffsetError()
        {
            PointD flangeXYfirstSplicePoint = GetFlangeXYfirstSplicePoint();
            // now recalculate the Z error of the seam
            double zToRemove = CalcRemainingOffsetError();
            CalcOverlapErrors();

            // The plane from the second-to-last section's points is applied to it and to the last
            // section, closing the offset at the seam between the last and first sections.
            FlangeSection beforeLastSection = _sectFlatness.Sections[_sectFlatness.sectConfig.NumberOfSections - 2];
            var differencePlaneXYZValues = CalcDiffPlaneForOffsetError(beforeLastSection, flangeXYfirstSplicePoint, zToRemove);

            for (int i = _sectFlatness.sectConfig.NumberOfSections - 2; i < _sectFlatness.sectConfig.NumberOfSections; i++)
            {
                UpdateReferencePlane(_sectFlatness.Sections[i], differencePlaneXYZValues);
            }

            // now compute the offset and splicing angle again
            zToRemove = CalcRemainingOffsetError();
            return CalcOverlapErrors();
        }


        /// <summary>
        /// Calculates the Z error offset at the flange seam closing) in sectioned techniqe.
        /// </summary>
        /// <returns></returns>
        private double CalcRemainingOffsetError()
        {
            // This is the error at the outer circle's last overlap column on the closing seam.
            return CalcOverlapErrors()[0][_config.CircleCount - 1, _config.OverlapNumber - 1];
        }



        /// <summary>
        /// Calculates the Z error of the first olap splicing (which should be between last to first overlaps).
        /// </summary>
        /// <returns></returns>
        private double CalcRemainingSlopeError()
        {
            // diffSplice = Olap1 - OlapNext(end)
            double[,] endOlapErrors = CalcOverlapErrors()[0];

            // The difference between the outer circle's last and first overlap errors on the
            // closing seam acts as the seam's slope.
            double diffSplice = endOlapErrors[_config.CircleCount - 1, _config.OverlapNumber - 1] - endOlapErrors[_config.CircleCount - 1, 0];
            return diffSplice;
        }




        private Plane CalcDiffPlaneForOffsetError(FlangeSection thisSection, PointD offsetPoint, double offsetError)
        {
            // get the smallest point in section
            FlangePoint largePoint1 = thisSection.PointsRaw[_config.CircleCount - 1];
            FlangePoint largePoint2 = thisSection.PointsRaw[_config.CircleCount * _config.OverlapNumber - 1];

            // Plane that is zero at the section's two outer overlap points and equal to
            // offsetError at offsetPoint. The seam to the previous section stays put while the
            // closing seam moves.
            double Z1 = 0;
            double Z2 = 0;
            double DZ = offsetError;

            double X1 = largePoint1.X;
            double Y1 = largePoint1.Y;
            double X2 = largePoint2.X;
            double Y2 = largePoint2.Y;

            double XP = offsetPoint.X;
            double YP = offsetPoint.Y;

            Plane diffPlaneXYZvalues = new Plane();

            diffPlaneXYZvalues.SetPlane(X1, Y1, Z1, X2, Y2, Z2, XP, YP, DZ);

            return diffPlaneXYZvalues;
        }


        /// <summary>
        /// Looks for the largest absolute overlap error in the inner circle. This should be minimized.
        /// </summary>
        /// <returns></returns>
        private double CalcMaxAbsErrorInnerCircle()
        {
            // Only entry [0,0] is checked, meaning circle 0 at the first overlap column, taken as
            // the inner circle.
            List<double[,]> satsWithErrors = CalcOverlapErrors();

            double retVal = 0;

            for (int i = 0; i < _config.NumberOfSections; i++)
            {
                // fetch only the first error
                double currentError = Math.Abs(satsWithErrors[i][0, 0]);
                if (currentError > retVal)
                {
                    retVal = currentError;
                }
            }

            return retVal;
        }



        /// <summary>
        /// This method uses different values of change in offset and splicing angle and finds what minimizes the error 
        /// in the inner circle splicing (which is measured using the max overlap error for all Olaps).
        /// </summary>
        private List<double[,]> MinimizeErrorsInnerCircle()
        {
            double remainingMaxError = CalcMaxAbsErrorInnerCircle();

            double changeInOffset = 0.001;

            double newMax;
            int maxIterations = 200000;
            int numOfIters = 0;

            // Greedy coordinate search with a fixed step of 0.001. It tries +step, then -step
            // (applied as -2 x step from the + state), and on a double failure steps back to the
            // start and stops. The loop ends only on failure or after the iteration cap.
            while (numOfIters < maxIterations)
            {
                // first change the slope and take the value if it is better than the old vaue...
                newMax = ChangeInnerCircleSplicings(changeInOffset);

                // if the positive slope change was worse (max error got bigger), try negative slope..
                if (newMax > remainingMaxError)
                {
                    newMax = ChangeInnerCircleSplicings(-2 * changeInOffset);
                }

                // if again worse, just return to previous state and made a break from the iteration loop
                if (newMax > remainingMaxError)
                {
                    // change the splicing back so the error is the same
                    newMax = ChangeInnerCircleSplicings(changeInOffset);
                    break;
                }

                remainingMaxError = newMax;

                numOfIters++;
            }
            CalcMaxAbsErrorInnerCircle();
            return CalcOverlapErrors();
        }



        private Plane CalcDiffPlaneForBetterInnerCircle(FlangeSection thisSection, double offsetChange)
        {
            FlangePoint point1 = thisSection.PointsRaw[_config.CircleCount - 1];
            FlangePoint point2 = thisSection.PointsRaw[_config.CircleCount * _config.OverlapNumber - 1];

            FlangePoint point3; //1st flange point

            double Z1 = 0;
            double Z2 = 0;
            double DZ = offsetChange;

            double X1 = point1.X;
            double Y1 = point1.Y;
            double X2 = point2.X;
            double Y2 = point2.Y;

            double X3;
            double Y3;

            if (_sectFlatness.sectConfig.CircleCount > 1)
            {
                point3 = thisSection.PointsRaw[0];

                X3 = point3.X;
                Y3 = point3.Y;
            }
            else
            {
                // With one circle there is no inner raw point, so one is made by scaling point1
                // toward the origin. This assumes the flange is centred on the origin.
                X3 = point1.X * 0.95;
                Y3 = point1.Y * 0.95;
            }

            Plane diffPlaneXYZvalues = new Plane();

            diffPlaneXYZvalues.SetPlane(X1, Y1, Z1, X2, Y2, Z2, X3, Y3, DZ);

            return diffPlaneXYZvalues;
        }



        private double ChangeInnerCircleSplicings(double offsetChange)
        {
            PointD flangeXYfirstSplicePoint = GetFlangeXYfirstSplicePoint();
            // now recalculate the Z error of the seam
            double zToRemove = CalcRemainingOffsetError();

            CalcOverlapErrors();

            FlangeSection previousSection = _sectFlatness.Sections[_sectFlatness.sectConfig.NumberOfSections - 2]; // the second to last section will store the ZOffset Plane
            Plane planeXYZ = CalcDiffPlaneForBetterInnerCircle(previousSection, offsetChange);

            // update the planes DP values in the last two sections
            for (int i = _sectFlatness.sectConfig.NumberOfSections - 2; i < _sectFlatness.sectConfig.NumberOfSections; i++)
            {
                UpdateReferencePlane(_sectFlatness.Sections[i], planeXYZ);
            }

            // now compute the offset and splicing angle again
            zToRemove = CalcRemainingOffsetError();
            CalcOverlapErrors();

            // Now we need to split the remaining OffsetError (zToRemove) between the first and last section            
            FlangeSection firstSection = _sectFlatness.Sections[0];
            FlangePoint point1First = firstSection._overlapPointsNext[_config.CircleCount - 1, 0];
            FlangePoint point2First = firstSection._overlapPointsNext[_config.CircleCount - 1, _config.OverlapNumber - 1];

            // The remaining offset is split half and half, in opposite directions, between the
            // first and last sections. Each is pivoted about its own seam with the middle
            // sections.
            MoveSectionAroundP1P2(firstSection, point1First, point2First, -zToRemove / 2);

            FlangeSection lastSection = _sectFlatness.Sections[_sectFlatness.sectConfig.NumberOfSections - 1];
            FlangePoint point1Last = lastSection.PointsRaw[_config.CircleCount - 1];
            FlangePoint point2Last = lastSection.PointsRaw[_config.CircleCount * _config.OverlapNumber - 1];

            MoveSectionAroundP1P2(lastSection, point1Last, point2Last, zToRemove / 2);

            // Uses a lower cap than the other loops, since this runs once for every step of the
            // inner-circle search.
            int maxIterations = 1500;
            int numOfIters = 1;
            // arbitrary large number
            double remainingError = 1000000;

            while (Math.Abs(remainingError) > 0.001 && numOfIters <= maxIterations)
            {
                // recalculate the Z error of the seam
                remainingError = CalcRemainingSlopeError();

                MoveSectionAroundP1P2(firstSection, point1First, point2First, remainingError * 0.3);
                MoveSectionAroundP1P2(lastSection, point1Last, point2Last, remainingError * 0.3);

                // now compute the offset and splicing angle again
                // need to loop by the remianing error not the error that was removed, because
                // effect of the plane on the central overlap will be different
                // the loop will stop once the remaining error is withing tolerance from 0

                remainingError = CalcRemainingSlopeError();

                numOfIters++;
            }

            zToRemove = CalcRemainingOffsetError();
            CalcOverlapErrors();

            return CalcMaxAbsErrorInnerCircle();
        }

        /// <summary>
        /// This function takes a section and moves it around two points, so that it 
        /// is tilted by a given offset. This can be used to change the splicing angle
        /// and to remove some of the offset errors.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="P1"></param>
        /// <param name="P2"></param>
        /// <param name="offset"></param>
        private void MoveSectionAroundP1P2(FlangeSection section, FlangePoint P1, FlangePoint P2, double offset)
        {
            PointD flangeXYfirstSplicePoint = GetFlangeXYfirstSplicePoint();
            double Z1 = 0;
            double Z2 = 0;

            Plane differencePlaneXYZvalues3 = new Plane();

            // Zero at P1 and P2 and equal to offset at the closing-seam point, so the section
            // pivots about the P1-P2 line.
            differencePlaneXYZvalues3.SetPlane(P1.X, P1.Y, Z1, P2.X, P2.Y, Z2, flangeXYfirstSplicePoint.X, flangeXYfirstSplicePoint.Y, offset);

            UpdateReferencePlane(section, differencePlaneXYZvalues3);
        }

        
        private void UpdateReferencePlane(FlangeSection section, Plane diffPlane)
        {
            Plane plane = new Plane();
            // A new Plane is assigned instead of changing the caller's, so a plane shared across
            // several sections is never modified through one of them.
            plane.setPlaneCoefficients(diffPlane.A, diffPlane.B, diffPlane.C, diffPlane.D);
            section.DiffPlane = plane;

            section.AdjustPlane();
        }


        /// <summary>
        /// Signed sum of the differences at the four corners of the seam grid. Opposite errors can
        /// cancel out, which is how a twist shows up as a small sum.
        /// </summary>
        private double CalcCornerPointsErrorSum(FlangePoint[,] overlappersThisSection, FlangePoint[,] overlappersNextSection, FlangeConfig config)
        {
            double sum1 = (overlappersThisSection[0, 0].Value - overlappersNextSection[0, 0].Value);
            double sum2 = (overlappersThisSection[config.CircleCount - 1, 0].Value - overlappersNextSection[config.CircleCount - 1, 0].Value);
            double sum3 = (overlappersThisSection[0, config.OverlapNumber - 1].Value - overlappersNextSection[0, config.OverlapNumber - 1].Value);
            double sum4 = (overlappersThisSection[config.CircleCount - 1, config.OverlapNumber - 1].Value - overlappersNextSection[config.CircleCount - 1, config.OverlapNumber - 1].Value);

            return 0d + sum1 + sum2 + sum3 + sum4;
        }


        private List<double[,]> SpliceNonlinearRegression()
        {
            List<FlangePoint[,]> overlappers1 = new List<FlangePoint[,]>();
            List<FlangePoint[,]> overlappers2 = new List<FlangePoint[,]>();

            for (int i = 0; i < _config.NumberOfSections - 1; i++)
            {
                FlangeSection nextSection = _sectFlatness.Sections[i + 1];
                FlangeSection section = _sectFlatness.Sections[i];

                overlappers1.Add(nextSection._overlapPointsPrevious);
                overlappers2.Add(section._overlapPointsNext);
            }
            // add the last overlap - last to first
            FlangeSection firstSec = _sectFlatness.Sections[0];
            FlangeSection lastSec = _sectFlatness.Sections[_config.NumberOfSections - 1];

            overlappers1.Add(firstSec._overlapPointsPrevious);
            overlappers2.Add(lastSec._overlapPointsNext);


            FigureOfMeritFunction funct = new FigureOfMeritFunction(overlappers1, overlappers2, _config);



            List<double[]> refPlanes = _sectFlatness.ReferencePlaneCoefficients;

            // Optimises the plane coefficients of sections 1 to 3 only, while section 0 stays
            // fixed as the reference. This needs at least 4 sections. D is scaled by 0.0001 so its
            // size is close to the slopes for the simplex steps; this assumes FigureOfMerit undoes
            // that scale.
            NelderMead.Regress(
                new SimplexConstant[]{
                new SimplexConstant(refPlanes[1][0], 0.00000005),
                new SimplexConstant(refPlanes[1][1], 0.00000005),
                new SimplexConstant(refPlanes[1][3]*0.0001, 0.00000005),
                new SimplexConstant(refPlanes[2][0], 0.00000005),
                new SimplexConstant(refPlanes[2][1], 0.00000005),
                new SimplexConstant(refPlanes[2][3]*0.0001, 0.00000005),
                new SimplexConstant(refPlanes[3][0], 0.00000005),
                new SimplexConstant(refPlanes[3][1], 0.00000005),
                new SimplexConstant(refPlanes[3][3]*0.0001, 0.00000005)
                },
                0.00000001,
                50000,
                funct.FigureOfMerit);



            List<double[,]> retVal = funct.CalcAllOverlapErrors(1);

            double fm = funct.FigureOfMerit(1, 2);

            return retVal;
        }


        /// <summary>
        /// Removes outlying (in terms of splicing error) points.
        /// </summary>
        private void RemoveWorstPoints()
        {
            for (int i = 0; i < _config.NumberOfSections; i++)
            {
                FlangeSection sect1 = _sectFlatness.Sections[i];
                // Wraps around so that the last section pairs with the first.
                FlangeSection sect2 = (i < _config.NumberOfSections - 1) ? _sectFlatness.Sections[i + 1] : _sectFlatness.Sections[0];

                FlangePoint[,] overlappersThisSeam1 = sect1._overlapPointsNext;
                FlangePoint[,] overlappersThisSeam2 = sect2._overlapPointsPrevious;

                List<FlangePoint[,]> overlappersA = new List<FlangePoint[,]>();
                List<FlangePoint[,]> overlappersB = new List<FlangePoint[,]>();

                overlappersA.Add(overlappersThisSeam1);
                overlappersB.Add(overlappersThisSeam2);

                double[,] fmValues = new double[_config.CircleCount, _config.OverlapNumber];

                for (int j = 0; j < _config.CircleCount; j++)
                {
                    for (int k = 0; k < _config.OverlapNumber; k++)
                    {
                        for (int m = 0; m < _config.CircleCount; m++)
                        {
                            for (int n = 0; n < _config.OverlapNumber; n++)
                            {
                                // Clears every flag of this seam so that only one candidate point
                                // is left out per trial.
                                overlappersThisSeam1[m, n].Record.SkipInSplicing = false;
                                overlappersThisSeam2[m, n].Record.SkipInSplicing = false;
                            }
                        }

                        overlappersThisSeam1[j, k].Record.SkipInSplicing = true;
                        overlappersThisSeam2[j, k].Record.SkipInSplicing = true;

                        // Splice2SectionsIdeal3Points uses only the first three unskipped points.
                        // Which three those are depends on the candidate left out.
                        Splice2SectionsIdeal3Points(sect1, sect2);

                        fmValues[j, k] = GetFigureOfMerit1Splice(overlappersA, overlappersB);
                    }
                }

                double minVal = double.PositiveInfinity;
                int iMin = -1;
                int jMin = -1;

                for (int j = 0; j < _config.CircleCount; j++)
                {
                    for (int k = 0; k < _config.OverlapNumber; k++)
                    {
                        double fm = fmValues[j, k];

                        // The candidate whose removal brings the seam merit closest to zero is
                        // taken as the worst point. That point stays skipped on both sides of the
                        // seam.
                        if (Math.Abs(fm) < Math.Abs(minVal))
                        {
                            minVal = fm;
                            iMin = j;
                            jMin = k;
                        }
                    }
                }

                overlappersThisSeam1[_config.CircleCount - 1, _config.OverlapNumber - 1].Record.SkipInSplicing = false;
                overlappersThisSeam2[_config.CircleCount - 1, _config.OverlapNumber - 1].Record.SkipInSplicing = false;

                if (iMin > -1 && jMin > -1)
                {
                    overlappersThisSeam1[iMin, jMin].Record.SkipInSplicing = true;
                    overlappersThisSeam2[iMin, jMin].Record.SkipInSplicing = true;
                }
            }
        }



        private double[] AnalyzeAllOverlapRegions()
        {
            double[] retVal = new double[_config.NumberOfSections];

            for (int i = 0; i < _config.NumberOfSections; i++)
            {
                FlangeSection sect1 = _sectFlatness.Sections[i];
                FlangeSection sect2 = (i < _config.NumberOfSections - 1) ? _sectFlatness.Sections[i + 1] : _sectFlatness.Sections[0];

                FlangePoint[,] overlappersThisSeam1 = sect1._overlapPointsNext;
                FlangePoint[,] overlappersThisSeam2 = sect2._overlapPointsPrevious;

                for (int j = 0; j < _config.CircleCount; j++)
                {
                    for (int k = 0; k < _config.OverlapNumber; k++)
                    {
                        // Each seam is spliced twice on three corners: first without the
                        // outer-last corner, then without the inner-last one. The larger-magnitude
                        // corner sum is kept as that seam's systematic error, with the second
                        // sum's sign flipped.
                        overlappersThisSeam1[j, k].Record.SkipInSplicing = true;
                        overlappersThisSeam2[j, k].Record.SkipInSplicing = true;
                    }
                }

                overlappersThisSeam1[0, 0].Record.SkipInSplicing = false;
                overlappersThisSeam2[0, 0].Record.SkipInSplicing = false;

                overlappersThisSeam1[_config.CircleCount - 1, 0].Record.SkipInSplicing = false;
                overlappersThisSeam2[_config.CircleCount - 1, 0].Record.SkipInSplicing = false;

                overlappersThisSeam1[0, _config.OverlapNumber - 1].Record.SkipInSplicing = false;
                overlappersThisSeam2[0, _config.OverlapNumber - 1].Record.SkipInSplicing = false;

                Splice2SectionsIdeal3Points(sect1, sect2);

                double sum1 = CalcCornerPointsErrorSum(overlappersThisSeam1, overlappersThisSeam2, _config);




                overlappersThisSeam1[_config.CircleCount - 1, _config.OverlapNumber - 1].Record.SkipInSplicing = false;
                overlappersThisSeam2[_config.CircleCount - 1, _config.OverlapNumber - 1].Record.SkipInSplicing = false;

                overlappersThisSeam1[0, _config.OverlapNumber - 1].Record.SkipInSplicing = true;
                overlappersThisSeam2[0, _config.OverlapNumber - 1].Record.SkipInSplicing = true;

                Splice2SectionsIdeal3Points(sect1, sect2);

                double sum2 = -CalcCornerPointsErrorSum(overlappersThisSeam1, overlappersThisSeam2, _config);
                retVal[i] = (Math.Abs(sum1) > Math.Abs(sum2)) ? sum1 : sum2;

                for (int j = 0; j < _config.CircleCount; j++)
                {
                    for (int k = 0; k < _config.OverlapNumber; k++)
                    {
                        // All flags are cleared afterwards so the main splicing sees every point.
                        overlappersThisSeam1[j, k].Record.SkipInSplicing = false;
                        overlappersThisSeam2[j, k].Record.SkipInSplicing = false;
                    }
                }

            }
            return retVal;

        }


        private double GetFigureOfMerit1Splice(List<FlangePoint[,]> overlappersA, List<FlangePoint[,]> overlappersB)
        {
            FigureOfMeritFunction funct = new FigureOfMeritFunction(overlappersA, overlappersB, _config);


            // Only the plane of the section behind overlappersB is fitted. This assumes all points
            // in that array share one ReferenceHandler.
            ReferencePlane<FlangePoint> refPlane = overlappersB[0][0, 0].ReferenceHandler;
            double[] coeffs = refPlane.ReferencePlaneCoefficients;

            NelderMead.Regress(
                new SimplexConstant[]{
                new SimplexConstant(coeffs[0], 0.00000005),
                new SimplexConstant(coeffs[1], 0.00000005),
                new SimplexConstant(coeffs[3]*0.0001, 0.00000005)
                },
                0.00000001,
                50000,
                funct.FigureOfMerit);

            return funct.FigureOfMerit(1, 2);
        }

        private void Splice2SectionsIdeal3Points(FlangeSection thisSection, FlangeSection nextSection)
        {
            List<double> X = new List<double>();
            List<double> Y = new List<double>();
            List<double> Z = new List<double>();

            for (int i = 0; i < _config.CircleCount; i++)
            {
                for (int j = 0; j < _config.OverlapNumber; j++)
                {
                    FlangePoint overlap1 = thisSection._overlapPointsNext[i, j];
                    FlangePoint overlap2 = nextSection._overlapPointsPrevious[i, j];

                    if (!overlap1.Record.SkipInSplicing && !overlap2.Record.SkipInSplicing)
                    {
                        X.Add(overlap1.X);
                        Y.Add(overlap1.Y);
                        // The plane fits the height difference next minus this at the coordinates
                        // of this section. The indexing needs at least three points that are not
                        // skipped, otherwise it throws.
                        Z.Add((overlap2.Value - overlap1.Value));
                    }
                }
            }

            thisSection.DiffPlane.SetPlane(
                X[0], Y[0], Z[0],
                X[1], Y[1], Z[1],
                X[2], Y[2], Z[2]);

            thisSection.AdjustPlane();
        }
    }
}
