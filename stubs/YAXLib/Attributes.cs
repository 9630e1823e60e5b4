// Stand-in for the YAXLib XML serializer's attributes (namespace YAXLibCE), written from the
// way the Measurements library uses them; no registry serves the original.
using System;

namespace YAXLibCE
{
    /// <summary>Which members of a type the serializer considers.</summary>
    public enum YAXSerializationFields { AllFields, AttributedFieldsOnly, PublicPropertiesOnly }

    /// <summary>What happens when a member is missing from the XML being read.</summary>
    public enum YAXExceptionTypes { Ignore, Warning, Error }

    /// <summary>
    /// Only FieldsToSerialize is here, unlike YAXLib, whose attribute also has an Options property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class YAXSerializableTypeAttribute : Attribute
    {
        public YAXSerializationFields FieldsToSerialize { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXSerializableFieldAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXDontSerializeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXSerializeAsAttribute : Attribute
    {
        public YAXSerializeAsAttribute(string serializeAs) { SerializeAs = serializeAs; }
        public string SerializeAs { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXOrderAttribute : Attribute
    {
        public YAXOrderAttribute(int order) { Order = order; }
        public int Order { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXElementForAttribute : Attribute
    {
        public YAXElementForAttribute(string parent) { Parent = parent; }
        public string Parent { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXAttributeForAttribute : Attribute
    {
        public YAXAttributeForAttribute(string parent) { Parent = parent; }
        public string Parent { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXAttributeForClassAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXErrorIfMissedAttribute : Attribute
    {
        /// <summary>
        /// There is no DefaultValue property here, unlike YAXLib, where it gives the value used
        /// when the member is missing.
        /// </summary>
        public YAXErrorIfMissedAttribute(YAXExceptionTypes treatAs) { TreatAs = treatAs; }
        public YAXExceptionTypes TreatAs { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXFormatAttribute : Attribute
    {
        public YAXFormatAttribute(string format) { Format = format; }
        public string Format { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class YAXEnumAttribute : Attribute
    {
        public YAXEnumAttribute(string alias) { Alias = alias; }
        public string Alias { get; private set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class YAXCommentAttribute : Attribute
    {
        public YAXCommentAttribute(string comment) { Comment = comment; }
        public string Comment { get; private set; }
    }
}
