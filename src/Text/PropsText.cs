/*
 * Saves a PropsBase tree as indented XML and reads it back into a new instance. Writing walks
 * every value of the props' item enum: nested props and list entries recurse as child elements,
 * null is marked with a null attribute, and other values become invariant-culture text. Reading
 * matches each child element by its id attribute and uses the PropList or PropItem attribute on
 * the enum field to choose how to rebuild the value. Lists are cleared and refilled, nested props
 * are created fresh, and plain values are parsed by the declared item type.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Xml;
using Calvetix.XB.Epma.Base;

namespace Calvetix.XB.Epma.Text
{
    /// <summary>
    /// プロパティを XML のテキストとして保存し、読み込みます。
    /// 各プロパティは型名の要素にバージョンを持ち、項目の値を項目名の要素（番号は id 属性）に持ちます。
    /// 入れ子のプロパティとリストの要素は、その中に順に書きます。
    /// </summary>
    internal static class PropsText
    {
        /// <summary>
        /// プロパティをファイルに保存します。
        /// </summary>
        internal static void Write(PropsBase props, string path)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                writer.WriteStartDocument();
                WriteProps(writer, props);
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// ファイルからプロパティを読み込みます。
        /// </summary>
        internal static T Read<T>(string path) where T : PropsBase, new()
        {
            XmlDocument document = new XmlDocument();
            document.Load(path);
            // Only the root's children are read; the root element's own name and version attribute
            // are not compared with the new instance.
            T props = new T();
            ReadProps(document.DocumentElement, props);
            return props;
        }

        private static void WriteProps(XmlWriter writer, PropsBase props)
        {
            writer.WriteStartElement(props.GetType().Name);
            writer.WriteAttributeString("version", props.Version);
            foreach (Enum item in Enum.GetValues(props.ItemEnum))
            {
                object value = props[item];
                writer.WriteStartElement(item.ToString());
                // Convert.ToInt32 gives the enum member's underlying number, which ReadProps later
                // turns back into the member with Enum.ToObject.
                writer.WriteAttributeString("id", Convert.ToInt32(item).ToString(CultureInfo.InvariantCulture));
                if (value is PropsList)
                {
                    // Each entry becomes a child element named after its own type, holding its own
                    // items, so lists of props nest to any depth.
                    foreach (PropsBase entry in (IList)value)
                    {
                        WriteProps(writer, entry);
                    }
                }
                else if (value is PropsBase)
                {
                    WriteProps(writer, (PropsBase)value);
                }
                else if (value == null)
                {
                    // Null gets a marker attribute and no text, which lets ReadProps tell it apart
                    // from an empty string.
                    writer.WriteAttributeString("null", "true");
                }
                else
                {
                    writer.WriteString(FormatValue(value));
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static void ReadProps(XmlElement element, PropsBase props)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                // Items are found by their number, which stays fixed for stored data; the element
                // name is for the reader.
                XmlElement child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }
                // GetAttribute returns an empty string for a missing id, and int.Parse then
                // throws. A number with no matching member still converts, but its ToString is the
                // number itself, so GetField returns null and the element is skipped below.
                Enum item = (Enum)Enum.ToObject(props.ItemEnum, int.Parse(child.GetAttribute("id"), CultureInfo.InvariantCulture));
                FieldInfo field = props.ItemEnum.GetField(item.ToString());
                if (field == null)
                {
                    continue;
                }
                PropListAttribute listAttribute = (PropListAttribute)Attribute.GetCustomAttribute(field, typeof(PropListAttribute));
                // For a non-list item the PropItem attribute has to be present, because its
                // ItemType is read without a null check in the branches below.
                PropItemAttribute itemAttribute = (PropItemAttribute)Attribute.GetCustomAttribute(field, typeof(PropItemAttribute));
                if (listAttribute != null)
                {
                    PropsList list = (PropsList)props[item];
                    // The list object the instance already holds is kept and emptied, so the
                    // file's entries replace its contents instead of adding to them.
                    list.Clear();
                    foreach (XmlNode entryNode in child.ChildNodes)
                    {
                        if (entryNode is XmlElement)
                        {
                            // Entries are built from the attribute's ItemType, not from the child
                            // element's name, so that type needs a public parameterless
                            // constructor.
                            PropsBase entry = (PropsBase)Activator.CreateInstance(listAttribute.ItemType);
                            ReadProps((XmlElement)entryNode, entry);
                            list.Add(entry);
                        }
                    }
                }
                else if (typeof(PropsBase).IsAssignableFrom(itemAttribute.ItemType))
                {
                    // A fresh instance replaces the current value, and every element child is read
                    // into it. A nested item written as null comes back as a default instance,
                    // because this branch is chosen before the null marker is looked at.
                    PropsBase nested = (PropsBase)Activator.CreateInstance(itemAttribute.ItemType);
                    foreach (XmlNode nestedNode in child.ChildNodes)
                    {
                        if (nestedNode is XmlElement)
                        {
                            ReadProps((XmlElement)nestedNode, nested);
                        }
                    }
                    props[item] = nested;
                }
                else if (child.GetAttribute("null") == "true")
                {
                    props[item] = null;
                }
                else
                {
                    props[item] = ParseValue(itemAttribute.ItemType, child.InnerText);
                }
            }
        }

        /// <summary>
        /// The output is shaped so that ParseValue can reverse it: an empty color becomes empty
        /// text, a named color its name, and any other color #AARRGGBB.
        /// </summary>
        private static string FormatValue(object value)
        {
            if (value is Color)
            {
                Color color = (Color)value;
                if (color.IsEmpty)
                {
                    return string.Empty;
                }
                // For example, Color.FromArgb(200, 10, 20, 30) is not a named color and is written
                // as #C80A141E.
                return color.IsNamedColor ? color.Name : "#" + color.ToArgb().ToString("X8", CultureInfo.InvariantCulture);
            }
            if (value is bool)
            {
                return XmlConvert.ToString((bool)value);
            }
            if (value is float)
            {
                // The R format keeps enough digits for the exact float or double to parse back,
                // including double.MaxValue.
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            }
            if (value is double)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            // Enums land here and are written by member name, which ParseValue reads back with
            // Enum.Parse.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object ParseValue(Type type, string text)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(Color))
            {
                if (text.Length == 0)
                {
                    return Color.Empty;
                }
                // HexNumber parses eight digits above 7FFFFFFF into a negative int, so colors with
                // alpha 128 or more still come back with the same ARGB.
                return text.StartsWith("#") ? Color.FromArgb(int.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture)) : Color.FromName(text);
            }
            if (type == typeof(bool))
            {
                return XmlConvert.ToBoolean(text);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            // Other types, such as numbers, go through Convert.ChangeType in invariant culture and
            // must accept the text FormatValue produced.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
