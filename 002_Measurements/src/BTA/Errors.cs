/*
 * Two empty exception types that carry no message or data, so callers can tell them apart only by
 * their type.
 */
using System;

namespace Measurements.BTA
{
    public class NoDetectorException : System.Exception
    {
        public NoDetectorException() { }
    }

    public class NoValuesException : System.Exception
    {
        public NoValuesException() { }
    }
}
