/*
 * Turns a bound set of XML nodes into a new node set by building an XPath query from their text.
 * Each node's text is quoted by XPathLiteral, placed into XmlConverterParameter.XPathCondition,
 * joined with "or" and inserted into XPathTemplate. The query runs against the owner document of
 * the first node. Conversion is one-way only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace taltaVel.FileTransfer
{
    /// <summary>
    /// Holds the two format strings XmlConverter needs. It derives from DependencyObject so both
    /// values can be set or bound in XAML. XPathCondition's {0} is a node's text as an XPath string
    /// literal, quotes included (e.g. @name={0}).
    /// </summary>
    public class XmlConverterParameter : DependencyObject
    {
        public static readonly DependencyProperty XPathTemplateProperty = DependencyProperty.Register(
            "XPathTemplate", typeof(string), typeof(XmlConverterParameter), new PropertyMetadata(null));
        public string XPathTemplate
        {
            get
            {
                return (string)GetValue(XPathTemplateProperty);
            }
            set
            {
                SetValue(XPathTemplateProperty, value);
            }
        }
        public static readonly DependencyProperty XPathConditionProperty = DependencyProperty.Register(
            "XPathCondition", typeof(string), typeof(XmlConverterParameter), new PropertyMetadata(null));
        public string XPathCondition
        {
            get
            {
                return (string)GetValue(XPathConditionProperty);
            }
            set
            {
                SetValue(XPathConditionProperty, value);
            }
        }
    }
    public class XmlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-enumerable value, a parameter of the wrong type, a missing format string or an
            // empty node set all give null instead of throwing.
            if(!(value is IEnumerable))
                return null;
            if (!(parameter is XmlConverterParameter))
                return null;
            XmlConverterParameter param = (XmlConverterParameter)parameter;
            if (param.XPathTemplate == null || param.XPathCondition == null)
                return null;
            
            XmlDocument doc = null;
            List<string> conditions = new List<string>();
            // The foreach casts each element to XmlNode, so a collection holding anything else
            // throws InvalidCastException.
            foreach (XmlNode node in (IEnumerable)value)
            {
                if (doc == null)
                    doc = node.OwnerDocument;
                conditions.Add(String.Format(param.XPathCondition, XPathLiteral(node.InnerText)));
            }
            if (doc == null)
                return null;

            // For example, nodes a and b with condition @name={0} and template //Item[{0}] give
            // //Item[@name='a' or @name='b'].
            string xPath = String.Format(param.XPathTemplate, String.Join(" or ", conditions.ToArray()));
            return doc.SelectNodes(xPath);
        }

        /// <summary>
        /// XPath 1.0 has no escape in a string literal: a value holding both quote kinds is joined
        /// with concat().
        /// </summary>
        private static string XPathLiteral(string s)
        {
            // For example, abc becomes 'abc', and it's becomes "it's" because it has no double
            // quote.
            if (!s.Contains("'"))
                return "'" + s + "'";
            if (!s.Contains("\""))
                return "\"" + s + "\"";
            // For example, a'b"c becomes concat('a',"'",'b"c'): every single quote is split out as
            // a double-quoted piece.
            return "concat('" + s.Replace("'", "',\"'\",'") + "')";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert builds a new query result that cannot be mapped back to the source nodes, so
            // any TwoWay or OneWayToSource binding throws here.
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
