/*
 * Static helpers that write typed values as element nodes holding text, and read them back from
 * child elements selected by name. Writers turn each value into a string and wrap it in a text
 * node under a new element. Rectangles are written as X,Y,Width,Height and colors as A,R,G,B. The
 * new element is not attached anywhere; the caller must append it. Readers that return bool report
 * whether the element exists and parses. Void overloads add a default or a clamp range. Numbers
 * and dates are formatted and parsed with the current culture.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;

namespace MdcQM
{
    public class XmlAPI
    {
        public static XmlNode CreateNode(XmlDocument xdoc, string elementName, string value)
        {
            // The element is created with an empty namespace URI.
            XmlNode result = xdoc.CreateNode(XmlNodeType.Element, elementName, string.Empty);
            XmlNode textNode = xdoc.CreateNode(XmlNodeType.Text, string.Empty, string.Empty);
            textNode.Value = value;
            result.AppendChild(textNode);
            return result;
        }

        public static XmlNode CreateNode(XmlDocument xdoc, string elementName, Rectangle rect)
        {
            // Rectangle(10, 20, 300, 200) becomes "10,20,300,200", the layout the Rectangle reader
            // splits back apart.
            return CreateNode(xdoc, elementName, string.Format("{0},{1},{2},{3}", rect.X, rect.Y, rect.Width, rect.Height));
        }

        public static XmlNode CreateNode(XmlDocument xdoc, string elementName, Color color)
        {
            // Alpha comes first, matching the argument order of Color.FromArgb in the Color
            // reader.
            return CreateNode(xdoc, elementName, string.Format("{0},{1},{2},{3}", color.A, color.R, color.G, color.B));
        }

        public static XmlNode CreateNode(XmlDocument xdoc, string elementName, int ival)
        {
            return CreateNode(xdoc, elementName, ival.ToString());
        }

        public static XmlNode CreateNode(XmlDocument xdoc, string elementName, bool bBool)
        {
            // Written as "True" or "False"; bool.TryParse accepts either, ignoring case.
            return CreateNode(xdoc, elementName, bBool.ToString());
        }
        public static XmlNode CreateNode(XmlDocument xdoc, string elementName, float fval)
        {
            // Written with the current culture, so the decimal separator may be a comma; the float
            // reader must run under the same culture.
            return CreateNode(xdoc, elementName, fval.ToString());
        }

        /// <summary>
        /// The full form uses the 24-hour "HH", so 15:00 is written as "15:00:00".
        /// </summary>
        public static XmlNode CreateNode(XmlDocument xdoc, string elementName, System.DateTime dTime, bool bJustDate)
        {
            // The "/" in a custom format string is the culture's date separator, so the output can
            // differ between cultures.
            if (bJustDate)
                return CreateNode(xdoc, elementName, dTime.ToString("yyyy/MM/dd"));
            else
                return CreateNode(xdoc, elementName, dTime.ToString("yyyy/MM/dd HH:mm:ss"));
        }

        public static bool Read(XmlNode node, string elementName, ref bool retBool)
        {
            // The name is evaluated as an XPath expression relative to node, and only the first
            // match is used.
            XmlNode n = node.SelectSingleNode(elementName);
            if (n != null)
            {
                // When the element exists but does not parse, TryParse still writes false into
                // retBool before this returns false.
                return bool.TryParse(n.InnerText, out retBool);
            }
            return false;
        }

        public static void Read(XmlNode node, string elementName, ref bool retBool, bool defBool)
        {
            // The default covers both a missing element and unparsable text.
            if (!Read(node, elementName, ref retBool))
                retBool = defBool;
        }

        public static bool Read(XmlNode node, string elementName, ref string retString)
        {
            XmlNode n = node.SelectSingleNode(elementName);
            if (n != null)
            {
                // An empty element still counts as found and yields an empty string.
                retString = n.InnerText;
                return true;
            }
            return false;
        }

        public static bool Read(XmlNode node, string elementName, ref List<string> strs)
        {
            // The list is cleared first, even when nothing matches; the caller must pass a
            // non-null list.
            strs.Clear();
            XmlNodeList nl = node.SelectNodes(elementName);
            // Returns true whenever an element matched, even if all matches were empty and the
            // list ends up empty.
            if (nl.Count > 0)
            {
                foreach (XmlNode n in nl)
                {
                    if (!string.IsNullOrEmpty(n.InnerText))
                        strs.Add(n.InnerText);
                }
                return true;
            }
            return false;
        }

        public static void Read(XmlNode node, string elementName, ref string retString, string defaultString)
        {
            // The default applies when the result is null or empty. A missing element leaves an
            // incoming non-empty retString as it was.
            Read(node, elementName, ref retString);
            if (string.IsNullOrEmpty(retString))
                retString = defaultString;
        }
        public static bool Read(XmlNode node, string elementName, ref int retInt)
        {
            XmlNode n = node.SelectSingleNode(elementName);
            if (n != null)
            {
                // A parse failure writes 0 into retInt.
                return int.TryParse(n.InnerText, out retInt);
            }
            return false;
        }

        public static void Read(XmlNode node, string elementName, ref int retInt, int defaultInt)
        {
            // If the element exists but fails to parse, retInt keeps defaultInt.
            retInt = defaultInt;
            XmlNode n = node.SelectSingleNode(elementName);
            // A failed TryParse has already written 0, so the default has to be assigned again.
            if (n != null && !int.TryParse(n.InnerText, out retInt))
            {
                retInt = defaultInt;
            }
        }

        public static bool Read(XmlNode node, string elementName, ref ushort retushort)
        {
            XmlNode n = node.SelectSingleNode(elementName);
            if (n != null)
            {
                return ushort.TryParse(n.InnerText, out retushort);
            }
            return false;
        }

        public static void Read(XmlNode node, string elementName, ref ushort retushort, ushort defaultushort)
        {
            // As with int, unparsable text keeps defaultushort.
            retushort = defaultushort;
            XmlNode n = node.SelectSingleNode(elementName);
            // A failed TryParse writes 0, which is why defaultushort is assigned again.
            if (n != null && !ushort.TryParse(n.InnerText, out retushort))
            {
                retushort = defaultushort;
            }
        }

        public static void Read(XmlNode node, string elementName, ref int retInt,
            int min, int max)
        {
            // With min 1 and max 10: "15" gives 10; "abc" parses to 0 and is raised to 1; a
            // missing element keeps the incoming value, for example 5, before clamping.
            Read(node, elementName, ref retInt);
            if (retInt < min)
                retInt = min;
            else if (retInt > max)
                retInt = max;
        }

        public static bool Read(XmlNode node, string elementName, ref float retFloat)
        {
            XmlNode n = node.SelectSingleNode(elementName);
            if (n != null)
            {
                // A parse failure writes 0 into retFloat.
                return float.TryParse(n.InnerText, out retFloat);
            }
            return false;
        }

        public static void Read(XmlNode node, string elementName, ref float retFloat,
            float min, float max)
        {
            // Clamped the same way as the int overload. A NaN value passes both comparisons and is
            // returned unchanged.
            Read(node, elementName, ref retFloat);
            if (retFloat < min)
                retFloat = min;
            else if (retFloat > max)
                retFloat = max;
        }

        public static bool Read(XmlNode node, string elementName, ref DateTime retDateTime)
        {
            XmlNode n = node.SelectSingleNode(elementName);
            if (n != null)
            {
                // A parse failure writes DateTime.MinValue into retDateTime.
                return DateTime.TryParse(n.InnerText, out retDateTime);
            }
            return false;
        }

        public static void Read(XmlNode node, string elementName, ref DateTime retDateTime, DateTime defDateTime)
        {
            // The default covers both a missing element and unparsable text.
            if (!Read(node, elementName, ref retDateTime))
                retDateTime = defDateTime;
        }

        public static bool Read(XmlNode node, string elementName, ref Color retColor)
        {
            XmlNode n = node.SelectSingleNode(elementName);
            if (n != null)
            {
                try
                {
                    string[] rgb = n.InnerText.Split(new char[] { ',' });
                    // A wrong field count, for example "1,2,3", returns false without throwing.
                    if (rgb.Length == 4)
                    {
                        // int.Parse throws on non-numeric text, and FromArgb throws when a value
                        // lies outside 0 to 255; both end up in the catch below.
                        retColor = Color.FromArgb(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2]), int.Parse(rgb[3]));
                        return true;
                    }
                }
                catch (Exception e)
                {
                    // The original exception type is lost and only its message is kept. The
                    // default-taking overload does not catch this, so bad numbers propagate even
                    // when a default is given.
                    throw new Exception(string.Format("XmlRead Color Fail! at {0}/{1} {2}", node.Name, elementName, e.Message));
                }
            }
            return false;
        }

        public static void Read(XmlNode node, string elementName, ref Color retColor, Color defColor)
        {
            if (!Read(node, elementName, ref retColor))
                retColor = defColor;
        }

        public static bool Read(XmlNode node, string elementName, ref Rectangle retRect)
        {
            XmlNode n = node.SelectSingleNode(elementName);
            if (n != null)
            {
                try
                {
                    string[] rgb = n.InnerText.Split(new char[] { ',' });
                    if (rgb.Length == 4)
                    {
                        // Fields are assigned one at a time, so a parse failure partway through
                        // leaves the earlier fields already changed when the exception is thrown.
                        retRect.X = int.Parse(rgb[0]);
                        retRect.Y = int.Parse(rgb[1]);
                        retRect.Width = int.Parse(rgb[2]);
                        retRect.Height = int.Parse(rgb[3]);
                        return true;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("XmlRead Rectangle Fail! at {0}/{1} {2}", node.Name, elementName, e.Message));
                }
            }
            return false;
        }

        public static void Read(XmlNode node, string elementName, ref Rectangle retRect, Rectangle defRect)
        {
            // The default replaces the value only when the element is missing or has the wrong
            // field count; bad numbers still throw.
            if (!Read(node, elementName, ref retRect))
                retRect = defRect;
        }
    }
}
