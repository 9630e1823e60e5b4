/*
 * Builds the OxyPlot models for a straightness measurement: a line chart of vertical and
 * horizontal values against distance, and a polar "Roundness" chart of the circles recorded at
 * StraightnessMeasurementPointMulti points. For the line chart, ComposeStraightnessChartModel
 * builds the series and axes and then calls UpdateStraightnessChartAnnotations, which expects the
 * vertical series first and the horizontal second. For the polar chart, ComposePolarChartModel
 * creates an empty polar model and fills it either through UpdatePolarChart (selection by point
 * index) or directly through UpdatePolarChartModel, which rebuilds axes, series and annotations on
 * every call. Each record's plotted radius comes from its radial deviation, scaled by
 * CalculateCircleScale and CalcEllipseSizeFactor; in global mode the circle is also shifted by its
 * point's offset, scaled by CalculateOffsetScale.
 */
using EasyLink.Extensions;
using Measurements;
using Measurements.Straightness;
using Measurements.Meta;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EasyLink.Program.UI.Straightness
{
    public static class StraightnessChartBuilder
    {
        /// <summary>
        /// Replaces both ref series with new ones and returns a new model. When both incoming
        /// series exist, their IsVisible values carry over, so a series the user hid stays hidden
        /// after a rebuild. When either is null, both start visible.
        /// </summary>
        public static PlotModel ComposeStraightnessChartModel(StraightnessMeasurementPointSingleAligment data, ref LineSeries vSeries, ref LineSeries hSeries)
        {
            bool isVisibleV = true;
            bool isVisibleH = true;
            if (vSeries != null && hSeries != null)
            {
                isVisibleV = vSeries.IsVisible;
                isVisibleH = hSeries.IsVisible;
            }

            vSeries = new LineSeries() { Title = "Vertical", IsVisible = isVisibleV };
            hSeries = new LineSeries() { Title = "Horizontal", IsVisible = isVisibleH };
            // Each point adds one entry to both series. Distance uses the large-distance output
            // unit on X, and the deviations use the small-distance output unit on Y.
            foreach (IStraightnessMeasurementPoint point in data.samples.MeasurementPoints)
            {
                vSeries.Points.Add(new DataPoint(
                    data.UnitConverter.ToOutput(UnitType.LargeDistance, point.Distance),
                    data.UnitConverter.ToOutput(UnitType.SmallDistance, point.VerticalValue)));
                hSeries.Points.Add(new DataPoint(
                    data.UnitConverter.ToOutput(UnitType.LargeDistance, point.Distance),
                    data.UnitConverter.ToOutput(UnitType.SmallDistance, point.HorizontalValue)));
            }

            PlotModel model = new PlotModel
            {
                Title = "Straightness",
                Legends = { new Legend { LegendPosition = LegendPosition.RightTop, LegendPlacement = LegendPlacement.Outside } },
                PlotMargins = new OxyThickness(50, 0, 0, 40)
            };
            // The X axis title shows mm or inches, and the Y axis title shows mm or mils, chosen
            // from the converter's unit system.
            model.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Title = "Distance [" + (data.UnitConverter.UnitSystem == Measurements.UnitConverter.UnitSystems.Metric ? strings.mm : strings.Inches) + "]",
                MinorGridlineStyle = LineStyle.Dot
            });
            model.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                Title = "Value [" + (data.UnitConverter.UnitSystem == Measurements.UnitConverter.UnitSystems.Metric ? strings.mm : strings.mils) + "]",
                IsZoomEnabled = true,
                MinorGridlineStyle = LineStyle.Dot,
                ExtraGridlines = new[] { 0.0 },
            });

            // The order matters: UpdateStraightnessChartAnnotations reads Series[0] as vertical
            // and Series[1] as horizontal.
            model.Series.Add(vSeries);
            model.Series.Add(hSeries);
            // Resetting the axes drops any zoom or pan left over from an earlier model, so the new
            // data is shown at full range.
            foreach (Axis axis in model.Axes)
                axis.Reset();

            UpdateStraightnessChartAnnotations(data, model);

            return model;
        }

        /// <summary>
        /// Rebuilds every point label from scratch, so call it again after toggling series
        /// visibility. Labels are numbered from 1 in collection order, so the third point is
        /// labelled 3 whether or not earlier points are reference points.
        /// </summary>
        public static void UpdateStraightnessChartAnnotations(StraightnessMeasurementPointSingleAligment data, PlotModel model)
        {
            model.Annotations.Clear();
            int i = 0;
            foreach (IStraightnessMeasurementPoint point in data.samples.MeasurementPoints)
            {
                i++;
                // A reference point gets a single dark-red label at its vertical value. It is
                // added even when the vertical series is hidden.
                if (point.IsReferencePoint)
                {
                    model.Annotations.Add(new PointAnnotation
                    {
                        X = data.UnitConverter.ToOutput(UnitType.LargeDistance, point.Distance),
                        Y = data.UnitConverter.ToOutput(UnitType.SmallDistance, point.VerticalValue),
                        Text = i.ToString() + " [REF]",
                        Fill = OxyColors.DarkRed
                    });
                }
                else
                {
                    // A non-reference point gets a label on each visible series, at that series'
                    // value, so hiding a series also removes its labels.
                    if (model.Series[0].IsVisible)
                    {
                        model.Annotations.Add(new PointAnnotation
                        {
                            X = data.UnitConverter.ToOutput(UnitType.LargeDistance, point.Distance),
                            Y = data.UnitConverter.ToOutput(UnitType.SmallDistance, point.VerticalValue),
                            Text = i.ToCode(),
                            Fill = OxyColors.LightBlue,
                            TextVerticalAlignment = VerticalAlignment.Middle
                        });
                    }

                    if (model.Series[1].IsVisible)
                    {
                        model.Annotations.Add(new PointAnnotation
                        {
                            X = data.UnitConverter.ToOutput(UnitType.LargeDistance, point.Distance),
                            Y = data.UnitConverter.ToOutput(UnitType.SmallDistance, point.HorizontalValue),
                            Text = i.ToCode(),
                            Fill = OxyColors.LightBlue,
                            TextVerticalAlignment = VerticalAlignment.Middle
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Picks circles by index into the measurement points and hands them to
        /// UpdatePolarChartModel. It returns null when nothing can be drawn, so callers must handle
        /// a null model.
        /// </summary>
        public static PlotModel UpdatePolarChart(
            StraightnessMeasurementPointSingleAligment data, 
            IEnumerable<MeasurementRecordMetaContainer> selectedMeasurementPoints, 
            int[] circles,
            PlotModel model, 
            bool useLocalCircleScale)
        {
            // An array holding only -1 means no circle is selected, and no model is produced.
            if (circles.Count() == 1 && circles[0] == -1)
                return null;

            List<StraightnessMeasurementPointMulti> parsedData = new List<StraightnessMeasurementPointMulti>();
            foreach (int circleIndex in circles)
            {
                IStraightnessMeasurementPoint point = null;
                // An index at or beyond the point count is skipped, as is any point that is not a
                // multi-record point. For example, with 5 points and circles {1, 7}, only point 1
                // is kept, and only if it is a StraightnessMeasurementPointMulti.
                if (data.samples.MeasurementPoints.Count > circleIndex)
                    point = data.samples.MeasurementPoints[circleIndex];
                if (point is StraightnessMeasurementPointMulti)
                    parsedData.Add(point as StraightnessMeasurementPointMulti);
            }
            // An empty array selects every multi-record point. A non-empty array that matched
            // nothing returns null.
            if (circles.Count() == 0)
            {
                foreach (IStraightnessMeasurementPoint point in data.samples.MeasurementPoints)
                {
                    if (point is StraightnessMeasurementPointMulti)
                        parsedData.Add(point as StraightnessMeasurementPointMulti);
                }
            }
            else
            {
                if (parsedData.Count == 0)
                    return null;
            }

            // With more than one circle, all are drawn on the global scale, so their sizes and
            // offsets stay comparable to each other.
            if (parsedData.Count > 1)
                useLocalCircleScale = false;


            return UpdatePolarChartModel(data, selectedMeasurementPoints, parsedData, model, useLocalCircleScale);
        }

        public static PlotModel ComposePolarChartModel(
            StraightnessMeasurementPointSingleAligment data, 
            IEnumerable<MeasurementRecordMetaContainer> selectedMeasurementPoints, 
            int[] selectedCircles,
            bool useLocalCircleScale)
        {
            PlotModel model = new PlotModel
            {
                Title = "Roundness",
                Legends = { new Legend { LegendPosition = LegendPosition.RightTop, LegendPlacement = LegendPlacement.Outside } },
                PlotType = PlotType.Polar,
                PlotMargins = new OxyThickness(10, 10, 1, 10),
                PlotAreaBorderColor = OxyColors.Transparent
            };

            return UpdatePolarChart(data, selectedMeasurementPoints, selectedCircles, model, useLocalCircleScale);
        }

        /// <summary>
        /// Because the int[] overload is the closer match for int arrays, this overload is reached
        /// with other collections. These skip the index logic and the null returns of
        /// UpdatePolarChart, and their items must already be StraightnessMeasurementPointMulti to
        /// be drawn.
        /// </summary>
        public static PlotModel ComposePolarChartModel(
            StraightnessMeasurementPointSingleAligment data,
            IEnumerable<MeasurementRecordMetaContainer> selectedMeasurementPoints,
            IEnumerable selectedCircles,
            bool useLocalCircleScale)
        {
            PlotModel model = new PlotModel
            {
                Title = "Roundness",
                Legends = { new Legend { LegendPosition = LegendPosition.RightTop, LegendPlacement = LegendPlacement.Outside } },
                PlotType = PlotType.Polar,
                PlotMargins = new OxyThickness(10, 10, 1, 10),
                PlotAreaBorderColor = OxyColors.Transparent
            };

            return UpdatePolarChartModel(data, selectedMeasurementPoints, selectedCircles, model, useLocalCircleScale);
        }

        /// <summary>
        /// Turns angles above 180 into negative labels, so 270 shows as -90. Exactly 180 stays 180.
        /// </summary>
        private static string formatLabel(double x)
        {
            return (x <= 180) ? x.ToString() : (-(360-x)).ToString();
        }

        /// <summary>
        /// Clears and re-adds the axes, series and annotations of the given model. It then draws
        /// one closed line per selected multi-record point, plus yellow markers for the selected
        /// records. A null selectedCircles returns the model with axes only.
        /// </summary>
        public static PlotModel UpdatePolarChartModel(
            StraightnessMeasurementPointSingleAligment data, 
            IEnumerable<MeasurementRecordMetaContainer> selectedMeasurementPoints, 
            IEnumerable selectedCircles,
            PlotModel model, 
            bool useLocalCircleScale)
        {
            model.Axes.Clear();

            // The angle axis spans 0 to 360 with major steps of 90 and minor steps of 22.5. Its
            // StartAngle of -90 and EndAngle of -450 turn the drawn circle by 90 degrees and run
            // it in the opposite direction to the default 0-to-360 span.
            model.Axes.Add(new AngleAxis
            {
                LabelFormatter = formatLabel,
                Minimum = 0,
                Maximum = 360,
                MinorStep = 360.0/16,
                MajorStep = 360/4,
                StartAngle = -90,
                EndAngle = -90 - 360,
                StringFormat = "0.00",
                IsPanEnabled = true,
                MinorTickSize = 0,
                MinorGridlineStyle = LineStyle.Dash,
            });

            // Radial tick text is transparent, because plotted radii are scaled display values
            // rather than measured lengths. The 0 to 2 range is fixed inside the drawing loop.
            model.Axes.Add(new MagnitudeAxis
            {
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dash,
                MajorStep = 2,
                MinorStep = 0.5,
                TickStyle = TickStyle.None,
                IsZoomEnabled = false,
                TextColor = OxyColors.Transparent,
            });

            // Both scales are computed over all points. circleScale is replaced per circle only in
            // local mode.
            double offsetScale = CalculateOffsetScale(data);
            double circleScale = CalculateCircleScale(data, false);
            
            model.Series.Clear();
            model.Annotations.Clear();
            if (selectedCircles == null)
                return model;

            foreach (object selectedCircle in selectedCircles)
            {
                if (selectedCircle is StraightnessMeasurementPointMulti)
                {
                    StraightnessMeasurementPointMulti selectedCircleStrPM = selectedCircle as StraightnessMeasurementPointMulti; // Parse data

                    // The series title uses the point's 1-based position in the full point list,
                    // so circle numbers match the point labels on the straightness chart.
                    int dataindex = data.samples.MeasurementPoints.MeasurementPointsList.IndexOf(selectedCircleStrPM);
                    LineSeries dataSeries = new LineSeries
                    {
                        Title = "Circle " + (dataindex + 1).ToString(),
                        LineStyle = LineStyle.Solid,
                        MarkerType = MarkerType.Circle,
                        MarkerSize = 5,
                        CanTrackerInterpolatePoints = false
                    };

                    if (useLocalCircleScale)
                        circleScale = CalculateCircleScale(data, true, dataindex);
                    double offsetFactor = CalcEllipseSizeFactor(selectedCircleStrPM, data, circleScale, useLocalCircleScale);

                    // Records are sorted into a copy, leaving the point's own record order
                    // unchanged. The copy's order matches the order in which the series points are
                    // added, and the marker lookup below relies on that.
                    List<StraightnessMeasurementRecord> sortedRecords = new List<StraightnessMeasurementRecord>();
                    sortedRecords.AddRange(selectedCircleStrPM.MeasurementRecords);
                    sortedRecords.Sort();

                    // Develop data
                    foreach (StraightnessMeasurementRecord record in sortedRecords)
                    {
                        double dataPointAngleRad = record.Angle * Math.PI / 180;
                        double dataPointDist = selectedCircleStrPM.GetRadialDeviationFromCircle(record);
                        // A deviation is mapped to a radius around a base of 1.5. A positive
                        // deviation moves the point inward and a negative one outward. For
                        // example, with circleScale 0.04, a deviation of 0.01 and a factor of 1,
                        // the radius is 1.5 - 0.25 = 1.25.
                        dataPointDist = offsetFactor * (1.5 - dataPointDist / circleScale);
                        double opX = dataPointDist * Math.Cos(dataPointAngleRad);
                        double opY = dataPointDist * Math.Sin(dataPointAngleRad);
                        // In global mode the circle is moved off center in Cartesian space by its
                        // point's vertical and horizontal values, divided by offsetScale, so the
                        // drawing also shows each circle's position.
                        if (!useLocalCircleScale)
                        {
                            opX -= selectedCircleStrPM.VerticalValue / offsetScale;
                            opY += selectedCircleStrPM.HorizontalValue / offsetScale;
                        }
                        // The shifted point is converted back to polar form. Atan2 gives an angle
                        // from -180 to 180, and the DataPoint stores magnitude as X and angle as
                        // Y, as polar series expect.
                        double opAngle = Math.Atan2(opY, opX) * 180 / Math.PI;
                        double opRadius = Math.Sqrt(Math.Pow(opX, 2) + Math.Pow(opY, 2));
                        dataSeries.Points.Add(new DataPoint(opRadius, opAngle));
                    }
                    // Repeating the first point closes the outline. This needs at least one record
                    // on the circle.
                    DataPoint firstpoint = dataSeries.Points.First();
                    dataSeries.Points.Add(new DataPoint(firstpoint.X, firstpoint.Y));
                    model.Series.Add(dataSeries);

                    if (selectedMeasurementPoints != null)
                    {
                        foreach (var record in selectedMeasurementPoints)
                        {
                            PointAnnotation point = new PointAnnotation();
                            point.Fill = OxyColors.Yellow;
                            point.Size = 4;

                            // A selected record is marked only if it belongs to this circle. Its
                            // index in sortedRecords is the index of its series point, and records
                            // from other circles give -1 and are skipped.
                            int iofPoint = sortedRecords.IndexOf(record.MeasurementRecord);
                            if (iofPoint < 0)
                                continue;
                            point.X = dataSeries.Points[iofPoint].X;
                            point.Y = dataSeries.Points[iofPoint].Y;

                            model.Annotations.Add(point);
                        }
                    }
                }

                // The radius range is fixed to 0 to 2 whenever at least one item is enumerated, so
                // circles keep the same size on screen regardless of autoscaling.
                Axis magAxis = model.Axes.FirstOrDefault(x => x is MagnitudeAxis);
                magAxis.Minimum = 0;
                magAxis.Maximum = 2;
            }

            return model;
        }

        /// <summary>
        /// Returns the value that offsets are divided by: twice the largest absolute vertical or
        /// horizontal value, at least 0.002, then rescaled. For example, if the largest value is
        /// 0.003, scale is 0.006 and dataResult is 0.003, so the result is 0.006 * shiftUpBy /
        /// 0.003 = 2 * shiftUpBy.
        /// </summary>
        private static double CalculateOffsetScale(StraightnessMeasurementPointSingleAligment data)
        {
            UnitConverter uc = data.UnitConverter;

            double scale = 0;
            double minScale = 0.002;
            foreach (IStraightnessMeasurementPoint point in data.samples.MeasurementPoints)
            {
                scale = Math.Max(scale, Math.Abs(point.VerticalValue));
                scale = Math.Max(scale, Math.Abs(point.HorizontalValue));
            }
            scale *= 2;
            if (scale < minScale)
                scale = minScale;

            // Rounding half the scale to 1e-9 gives the base that shiftUpBy is compared with.
            // Because the scale is at least 0.002, dataResult is not zero in the division below.
            double dataResult = uc.RoundToResolution(scale / 2, 0.000000001);
            double shiftUpBy = dataResult.ConvertToSemiLogDouble();
            // shiftUpBy is floored at the converter resolution, so the result never falls below
            // twice the resolution.
            if (shiftUpBy < uc.Resolution)
                shiftUpBy = uc.Resolution;
            scale *= shiftUpBy / dataResult;

            return scale;
        }

        /// <summary>
        /// Returns the deviation divisor for the polar radii. The global form, also used whenever
        /// index is -1, scans every multi-record point. The local form reads only the point at
        /// index.
        /// </summary>
        private static double CalculateCircleScale(StraightnessMeasurementPointSingleAligment data, bool useLocalCircleScale, int index = -1)
        {
            // Get global or local scale
            double result;
            UnitConverter uc = data.UnitConverter;

            double min = double.PositiveInfinity;
            double max = double.NegativeInfinity;
            double minOv = 0;
            double maxRd = double.NegativeInfinity;
            double minRd = double.PositiveInfinity;
            // The global pass includes the spread between the largest and smallest mean radii as a
            // candidate extreme, so the scale also covers the size differences that
            // CalcEllipseSizeFactor draws.
            if (!useLocalCircleScale || index == -1)
            {
                foreach (IStraightnessMeasurementPoint point in data.samples.MeasurementPoints)
                {
                    if (point is StraightnessMeasurementPointMulti)
                    {
                        StraightnessMeasurementPointMulti pointPM = point as StraightnessMeasurementPointMulti;
                        foreach (StraightnessMeasurementRecord record in point.MeasurementRecords)
                        {
                            double dataPointDist = pointPM.GetRadialDeviationFromCircle(record);
                            min = Math.Min(dataPointDist, min);
                            max = Math.Max(dataPointDist, max);
                        }
                    }
                }
                foreach (IStraightnessMeasurementPoint point in data.samples.MeasurementPoints)
                {
                    if (point is StraightnessMeasurementPointMulti)
                    {
                        StraightnessMeasurementPointMulti pointPM = point as StraightnessMeasurementPointMulti;
                        // minOv ends up holding the largest ovality found. A NaN ovality counts as
                        // 0.05 in input units.
                        if (!double.IsNaN(pointPM.OvalityValue))
                            minOv = Math.Max(minOv, pointPM.OvalityValue);
                        else
                            minOv = Math.Max(minOv, 0.05);
                        double rad = pointPM.MeanRadius;
                        minRd = Math.Min(minRd, rad);
                        maxRd = Math.Max(maxRd, rad);
                    }
                }
                double diff = Math.Abs(maxRd - minRd);
                min = Math.Min(diff, min);
                max = Math.Max(diff, max);
            }
            else
            {
                // If the point at index is not a multi-record point, min and max stay infinite.
                IStraightnessMeasurementPoint point = data.samples.MeasurementPoints[index];
                if (point is StraightnessMeasurementPointMulti)
                {
                    StraightnessMeasurementPointMulti pointPM = point as StraightnessMeasurementPointMulti;
                    foreach (StraightnessMeasurementRecord record in point.MeasurementRecords)
                    {
                        double dataPointDist = pointPM.GetRadialDeviationFromCircle(record);
                        min = Math.Min(dataPointDist, min);
                        max = Math.Max(dataPointDist, max);
                    }
                    if (!double.IsNaN(pointPM.OvalityValue))
                        minOv = Math.Max(minOv, pointPM.OvalityValue);
                    else
                        minOv = Math.Max(minOv, 0.05);
                    double rad = pointPM.MeanRadius;
                    minRd = Math.Min(minRd, rad);
                    maxRd = Math.Max(maxRd, rad);
                }
            }
            
            // Calculate scale
            result = 4 * Math.Max(Math.Abs(min), Math.Abs(max));
            // The base scale is four times the largest absolute extreme, so deviations up to that
            // extreme take at most a quarter of the scale, which is at most 0.25 radius units at a
            // factor of 1. The result is then raised to at least the largest ovality.
            result = Math.Max(result, minOv);

            // dataResult and shiftUpBy are in output small-distance units, and minOv is converted
            // to match before the comparisons.
            double dataResult = uc.ToOutputFullResolution(UnitType.SmallDistance, result/2);
            double shiftUpBy = dataResult.ConvertToSemiLogDouble();
            minOv = uc.ToOutputFullResolution(UnitType.SmallDistance, minOv);
            if (shiftUpBy < minOv)
                shiftUpBy = (minOv).ConvertToSemiLogDouble();
            // The rounded step is raised in stages: first to minOv's rounded value, then to twice
            // minOv's if it is still below minOv, then to at least the rounded output of 0.05, and
            // finally to at least the resolution.
            if (shiftUpBy < minOv)
                shiftUpBy = (minOv*2).ConvertToSemiLogDouble();
            if (shiftUpBy < uc.ToOutputFullResolution(UnitType.SmallDistance, 0.05))
                shiftUpBy = (uc.ToOutputFullResolution(UnitType.SmallDistance, 0.05)).ConvertToSemiLogDouble();
            if (shiftUpBy < uc.Resolution)
                shiftUpBy = uc.Resolution;
            // The input-unit result is multiplied by the ratio of the chosen step to dataResult,
            // so result/2 corresponds to shiftUpBy in output units.
            result *= shiftUpBy / dataResult;

            return result;
        }

        /// <summary>
        /// Shrinks a circle according to how much smaller its mean radius is than the largest mean
        /// radius among the multi-record points, with a factor of 1 for the largest. In local mode
        /// it always returns 1.
        /// </summary>
        private static double CalcEllipseSizeFactor(StraightnessMeasurementPointMulti measurementPoint, StraightnessMeasurementPointSingleAligment data, double scale, bool useLocalCircleScale)
        {
            if (useLocalCircleScale)
                return 1;

            const double minFactor = 2d / 3d;
            double radOfCurCirlce = measurementPoint.MeanRadius;
            double maxRad = double.NegativeInfinity;
            foreach (IStraightnessMeasurementPoint point in data.samples.MeasurementPoints)
            {
                if (point is StraightnessMeasurementPointMulti)
                {
                    StraightnessMeasurementPointMulti pointPM = point as StraightnessMeasurementPointMulti;
                    double rad = pointPM.MeanRadius;
                    maxRad = Math.Max(maxRad, rad);
                }
            }
            double dif = Math.Abs(maxRad - radOfCurCirlce);
            // The shrink is the radius gap over the scale, times 2/3. For example, with scale 0.04
            // and a gap of 0.01, the factor is 1 - 0.25 * 2/3 ≈ 0.833.
            return 1 - dif / scale * minFactor;
        }
    }
}
