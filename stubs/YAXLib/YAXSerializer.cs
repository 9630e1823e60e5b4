// Stand-in for YAXLib's YAXSerializer: writes and reads the members that carry the YAX attributes.
//
// Rules (from the way the Measurements library uses the attributes):
// - Only members with a YAX attribute are handled (any visibility, inherited ones too), in every
//   FieldsToSerialize mode; YAXDontSerialize excludes a member. An override that repeats the
//   attributes replaces the base member, so it appears once.
// - Members are processed by YAXOrder (members without one come last, base class first), on
//   write and on read.
// - A null member is written as an empty element and read back as null.
// - On read, a missing member throws unless it is marked YAXErrorIfMissed(Ignore); members
//   without a setter are written but not read. The root element must carry the type's name.
// - A list writes one element per item, named after the item type; an array also writes its
//   lengths in a "dims" attribute ("3,2"), items in row-major order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace YAXLibCE
{
    public class YAXSerializer
    {
        private readonly Type _type;

        private static readonly Dictionary<Type, List<Member>> _members = new Dictionary<Type, List<Member>>();

        public YAXSerializer(Type type) { _type = type; }

        public XDocument SerializeToXDocument(object obj)
        {
            XElement root = new XElement(TypeName(_type));
            WriteMembers(root, obj, _type);
            return new XDocument(root);
        }

        public object Deserialize(string input)
        {
            XElement root = XDocument.Parse(input).Root;
            if (root.Name.LocalName != TypeName(_type))
                throw new FormatException("Root element <" + root.Name.LocalName + "> is not <" + TypeName(_type) + ">.");
            object obj = Activator.CreateInstance(_type, true);
            ReadMembers(root, obj, _type);
            return obj;
        }

        #region Writing

        private static void WriteMembers(XElement element, object obj, Type type)
        {
            foreach (Member m in MembersOf(type))
            {
                object value = m.Get(obj);
                if (m.AttributeForClass)
                {
                    element.SetAttributeValue(m.Name, ToText(value, m.Format));
                }
                else if (m.AttributeFor != null)
                {
                    Path(element, m.AttributeFor, true).SetAttributeValue(m.Name, ToText(value, m.Format));
                }
                else
                {
                    XElement parent = m.ElementFor == null ? element : Path(element, m.ElementFor, true);
                    XElement child = WriteValue(m.Name, value, m.Type, m.Format);
                    XElement existing = parent.Element(m.Name);
                    if (existing != null)
                    {
                        // Element already made by another member's YAXAttributeFor: merge.
                        existing.Add(child.Attributes());
                        existing.Add(child.Nodes());
                    }
                    else
                    {
                        if (m.Comment != null)
                            parent.Add(new XComment(m.Comment));
                        parent.Add(child);
                    }
                }
            }
        }

        private static XElement WriteValue(string name, object value, Type type, string format)
        {
            XElement element = new XElement(name);
            if (value == null)
                return element;
            if (IsSimple(type))
            {
                element.Value = ToText(value, format);
            }
            else if (type.IsArray)
            {
                Array array = (Array)value;
                Type itemType = type.GetElementType();
                int[] lengths = new int[array.Rank];
                for (int i = 0; i < array.Rank; i++)
                    lengths[i] = array.GetLength(i);
                element.SetAttributeValue("dims", string.Join(",", lengths));
                foreach (object item in array)
                    element.Add(WriteValue(TypeName(itemType), item, itemType, null));
            }
            else if (IsList(type))
            {
                Type itemType = type.GetGenericArguments()[0];
                foreach (object item in (IEnumerable)value)
                    element.Add(WriteValue(TypeName(itemType), item, itemType, null));
            }
            else
            {
                WriteMembers(element, value, type);
            }
            return element;
        }

        private static string ToText(object value, string format)
        {
            if (value == null)
                return "";
            if (value is string)
                return (string)value;
            if (value is Enum)
            {
                string name = value.ToString();
                FieldInfo field = value.GetType().GetField(name);
                YAXEnumAttribute alias = field == null ? null : (YAXEnumAttribute)Attribute.GetCustomAttribute(field, typeof(YAXEnumAttribute));
                return alias != null ? alias.Alias : name;
            }
            if (format != null && value is IFormattable)
                return ((IFormattable)value).ToString(format, CultureInfo.InvariantCulture);
            if (value is double)
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is float)
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Reading

        private static void ReadMembers(XElement element, object obj, Type type)
        {
            foreach (Member m in MembersOf(type))
            {
                if (!m.CanSet)
                    continue;

                XAttribute attribute = null;
                XElement child = null;
                if (m.AttributeForClass)
                {
                    attribute = element.Attribute(m.Name);
                }
                else if (m.AttributeFor != null)
                {
                    XElement holder = Path(element, m.AttributeFor, false);
                    attribute = holder == null ? null : holder.Attribute(m.Name);
                }
                else
                {
                    XElement parent = m.ElementFor == null ? element : Path(element, m.ElementFor, false);
                    child = parent == null ? null : parent.Element(m.Name);
                }

                if (attribute == null && child == null)
                {
                    if (m.IfMissed == YAXExceptionTypes.Ignore)
                        continue;
                    throw new FormatException("Member " + type.Name + "." + m.Info.Name + " (<" + m.Name + ">) is missing.");
                }

                m.Set(obj, attribute != null ? Parse(attribute.Value, m.Type) : ReadValue(child, m.Type));
            }
        }

        private static object ReadValue(XElement element, Type type)
        {
            if (IsSimple(type))
                return Parse(element.Value, type);

            if (type.IsArray)
            {
                XAttribute dims = element.Attribute("dims");
                if (dims == null)
                    return null;
                int[] lengths = dims.Value.Split(',').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                Type itemType = type.GetElementType();
                Array array = Array.CreateInstance(itemType, lengths);
                List<XElement> items = element.Elements().ToList();
                if (items.Count != array.Length)
                    throw new FormatException("<" + element.Name.LocalName + "> holds " + items.Count + " items, dims say " + array.Length + ".");
                int[] index = new int[lengths.Length];
                foreach (XElement item in items)
                {
                    array.SetValue(ReadValue(item, itemType), index);
                    // Row-major: the last index runs fastest.
                    for (int d = index.Length - 1; d >= 0; d--)
                    {
                        if (++index[d] < lengths[d])
                            break;
                        index[d] = 0;
                    }
                }
                return array;
            }

            if (IsList(type))
            {
                Type itemType = type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(type);
                foreach (XElement item in element.Elements())
                    list.Add(ReadValue(item, itemType));
                return list;
            }

            // An empty element stands for null (attributes other members put on it do not count).
            if (!element.Nodes().Any() && !MembersOf(type).Any(m => m.AttributeForClass && element.Attribute(m.Name) != null))
                return null;

            object obj = Activator.CreateInstance(type, true);
            ReadMembers(element, obj, type);
            return obj;
        }

        private static object Parse(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    YAXEnumAttribute alias = (YAXEnumAttribute)Attribute.GetCustomAttribute(field, typeof(YAXEnumAttribute));
                    if (alias != null && alias.Alias == text.Trim())
                        return field.GetValue(null);
                }
                return Enum.Parse(type, text.Trim(), true);
            }
            if (type == typeof(bool))
                return bool.Parse(text.Trim());
            return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Types and members

        private static XElement Path(XElement element, string path, bool create)
        {
            foreach (string part in path.Split('/'))
            {
                XElement next = element.Element(part);
                if (next == null)
                {
                    if (!create)
                        return null;
                    next = new XElement(part);
                    element.Add(next);
                }
                element = next;
            }
            return element;
        }

        private static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
        }

        private static bool IsList(Type type)
        {
            return type.IsGenericType && typeof(IList).IsAssignableFrom(type);
        }

        private static string TypeName(Type type)
        {
            YAXSerializeAsAttribute alias = (YAXSerializeAsAttribute)Attribute.GetCustomAttribute(type, typeof(YAXSerializeAsAttribute), false);
            return alias != null ? alias.SerializeAs : type.Name;
        }

        private static List<Member> MembersOf(Type type)
        {
            lock (_members)
            {
                List<Member> list;
                if (!_members.TryGetValue(type, out list))
                {
                    list = CollectMembers(type);
                    _members[type] = list;
                }
                return list;
            }
        }

        private static List<Member> CollectMembers(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                chain.Insert(0, t);

            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            List<Member> list = new List<Member>();
            foreach (Type t in chain)
            {
                IEnumerable<MemberInfo> declared = t.GetFields(flags).OrderBy(f => f.MetadataToken).Cast<MemberInfo>()
                    .Concat(t.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0).OrderBy(p => p.MetadataToken));
                foreach (MemberInfo info in declared)
                {
                    object[] attributes = info.GetCustomAttributes(false);
                    // Members without a YAX attribute are skipped even under AllFields, where
                    // YAXLib also takes unattributed fields.
                    if (!attributes.Any(a => a.GetType().Namespace == typeof(YAXSerializer).Namespace)
                        || attributes.Any(a => a is YAXDontSerializeAttribute))
                        continue;
                    Member member = new Member(info, attributes);
                    // An override repeating the attributes replaces the base member.
                    int i = IsOverride(info) ? list.FindIndex(m => m.Info is PropertyInfo && m.Info.Name == info.Name) : -1;
                    if (i >= 0)
                        list[i] = member;
                    else
                        list.Add(member);
                }
            }
            return list.OrderBy(m => m.Order).ToList();
        }

        private static bool IsOverride(MemberInfo info)
        {
            PropertyInfo p = info as PropertyInfo;
            if (p == null)
                return false;
            MethodInfo accessor = p.GetGetMethod(true) ?? p.GetSetMethod(true);
            return accessor.GetBaseDefinition().DeclaringType != accessor.DeclaringType;
        }

        private class Member
        {
            public readonly MemberInfo Info;
            public readonly Type Type;
            public readonly string Name;
            public readonly int Order = int.MaxValue;
            public readonly string ElementFor;
            public readonly string AttributeFor;
            public readonly bool AttributeForClass;
            public readonly YAXExceptionTypes IfMissed = YAXExceptionTypes.Error;
            public readonly string Format;
            public readonly string Comment;

            public Member(MemberInfo info, object[] attributes)
            {
                Info = info;
                Type = info is FieldInfo ? ((FieldInfo)info).FieldType : ((PropertyInfo)info).PropertyType;
                Name = info.Name;
                foreach (object a in attributes)
                {
                    if (a is YAXSerializeAsAttribute) Name = ((YAXSerializeAsAttribute)a).SerializeAs;
                    else if (a is YAXOrderAttribute) Order = ((YAXOrderAttribute)a).Order;
                    else if (a is YAXElementForAttribute) ElementFor = ((YAXElementForAttribute)a).Parent;
                    else if (a is YAXAttributeForAttribute) AttributeFor = ((YAXAttributeForAttribute)a).Parent;
                    else if (a is YAXAttributeForClassAttribute) AttributeForClass = true;
                    else if (a is YAXErrorIfMissedAttribute) IfMissed = ((YAXErrorIfMissedAttribute)a).TreatAs;
                    else if (a is YAXFormatAttribute) Format = ((YAXFormatAttribute)a).Format;
                    else if (a is YAXCommentAttribute) Comment = ((YAXCommentAttribute)a).Comment;
                }
            }

            public bool CanSet
            {
                get { return Info is FieldInfo || ((PropertyInfo)Info).GetSetMethod(true) != null; }
            }

            public object Get(object obj)
            {
                return Info is FieldInfo ? ((FieldInfo)Info).GetValue(obj) : ((PropertyInfo)Info).GetValue(obj, null);
            }

            public void Set(object obj, object value)
            {
                if (Info is FieldInfo)
                    ((FieldInfo)Info).SetValue(obj, value);
                else
                    ((PropertyInfo)Info).SetValue(obj, value, null);
            }
        }

        #endregion
    }
}
