/*
 * Loads and saves a Twist by delegating to YAXLibSerializerUtils, which deserializes a file as the
 * Twist type or serializes one to a path along with "mt" and a fixed namespace string.
 */
using System.Xml.Serialization;
using Measurements.Common;
using System.Xml.Schema;
using System.Xml;
using Measurements.Twist;

namespace Measurements.Utilities.Xml
{
	public static class TwistXml
	{
		public static Twist.Twist LoadFromFile(string fileToOpenName)
		{
            return (Twist.Twist)YAXLibSerializerUtils.DeserializeFromFile(fileToOpenName, typeof (Twist.Twist));
		}

		public static void SaveToFile(Twist.Twist twist, string fullpath)
		{
            YAXLibSerializerUtils.SerializeToFile(twist, "mt", "www.jaldevo.com/flatness/twist", fullpath);
		}
	}
}
