namespace EasyLink.Program.Summary.Straightness
{
    /// <summary>
    /// Empty marker class with no members, declared in the Straightness namespace although its file
    /// sits beside the squareness and spindle parsers.
    /// </summary>
    class ParserTag
    {
    }
}
