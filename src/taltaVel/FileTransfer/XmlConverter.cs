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
    /// values can be set or bound in XAML.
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
            if(!(value is IEnumerable))
                return null;
            if (!(parameter is XmlConverterParameter))
                return null;
            XmlConverterParameter param = (XmlConverterParameter)parameter;
            if (param.XPathTemplate == null || param.XPathCondition == null)
                return null;
            
            XmlDocument doc = null;
            List<string> conditions = new List<string>();
            // Throws InvalidCastException if the sequence holds anything other than XmlNode.
            foreach (XmlNode node in (IEnumerable)value)
            {
                if (doc == null)
                    doc = node.OwnerDocument;
                // InnerText is inserted as-is, so a quote inside a value changes the XPath, and
                // SelectNodes may throw.
                conditions.Add(String.Format(param.XPathCondition, node.InnerText));
            }
            // An empty input sequence returns null rather than an empty node list.
            if (doc == null)
                return null;

            string xPath = String.Format(param.XPathTemplate, String.Join(" or ", conditions.ToArray()));
            return doc.SelectNodes(xPath);
        }

        /// <summary>
        /// The conversion is one-way only, so any TwoWay binding that uses this converter will
        /// throw.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
