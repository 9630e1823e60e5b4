/*
 * Lists the measuring methods with fixed numbers: clock 0, easyturn 1, multipoint 2, auto 3.
 */
namespace Measurements.Shaft.Train
{

    public enum Measuringmethod {
        clock = 0,
        easyturn = 1, multipoint = 2,  auto = 3    
    }
}
