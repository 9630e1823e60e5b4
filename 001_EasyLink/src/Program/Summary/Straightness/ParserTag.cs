namespace EasyLink.Program.Summary.Straightness
{
    /// <summary>
    /// Empty marker class with no members.
    /// </summary>
    class ParserTag
    {
    }
}
