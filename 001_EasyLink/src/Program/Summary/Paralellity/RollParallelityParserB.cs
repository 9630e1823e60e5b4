/*
 * Declares a roll parallelity parser that only inherits its base behaviour.
 */
namespace EasyLink.Program.Summary.Paralellity
{
    class RollParallelityParserB : RollParallelityParserBase
    {
    }
}
