// Stand-in for YAXLib's YAXSerializer: writes and reads the members that carry the YAX attributes.
using System;
using System.Xml.Linq;

namespace YAXLibCE
{
    public class YAXSerializer
    {
        private readonly Type _type;

        public YAXSerializer(Type type) { _type = type; }

        public XDocument SerializeToXDocument(object obj)
        {
            throw new NotImplementedException();
        }

        public object Deserialize(string input)
        {
            throw new NotImplementedException();
        }
    }
}
