namespace Measurements.Flatness {

    public enum BestReferenceMode {

        /// <summary>
        /// For computing flatness using negative referens. Find the minimum value and put
        /// minimum value to zero.
        /// </summary>
        Negative,

        /// <summary>
        /// For computing flatness using positive referens. Find the maximum value and put
        /// maximum value to zero.
        /// </summary>
        Positive,

        /// <summary>
        /// For computing flatness flatness in within area and whole area around zero. Zero is given.
        /// </summary>
        Global,

        /// <summary>
        /// The three RMS members mirror the three modes above them.
        /// </summary>
        NegativeRMS,
        PositiveRMS,
        GlobalRMS
    }
}
