namespace Measurements.Shaft.Train
{
    public enum Orientation
    {
        /// <summary>
        /// The vertical
        /// </summary>
        Vertical,

        /// <summary>
        /// The horizontal
        /// </summary>
        Horizontal,

        /// <summary>
        /// The perspectiv
        /// </summary>
        Perspective,
        /// <summary>
        /// Both and Agnostic take the values 3 and 4.
        /// </summary>
        Both,
        Agnostic
    }
}
