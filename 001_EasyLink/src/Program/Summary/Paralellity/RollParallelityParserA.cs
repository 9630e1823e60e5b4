/*
 * Declares a roll parallelism parser variant that adds nothing to its base class beyond an empty
 * constructor.
 */
using Microsoft.Office.Interop.Excel;
using EasyLink.Program.UI;
using Measurements;
using Measurements.RollParallelity;
using EasyLink.Program.UI.Paralellity;

namespace EasyLink.Program.Summary.Paralellity
{
    class RollParallelityParserA : RollParallelityParserBase
    {
        public RollParallelityParserA()
        {
        }
    }
}
