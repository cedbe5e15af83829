// Stand-in for the host program's common services the plug-ins use: texts (L), the colour theme,
// template attributes and portfolio calculators.
using System;
using System.Xml;

namespace SmartX.Common
{
    /// <summary>Localisation: Russian is the source language, so a text is returned as it is.</summary>
    public static class L
    {
        public static string T(string text) { return text; }
        public static event EventHandler CultureChanged;
    }

    public static class ColorThemeManager
    {
        public static Nevron.UI.ColorScheme CurrentColorScheme { get; set; }
    }

    /// <summary>The attributes of one plug-in's element in the template file.</summary>
    public class XmlNodeManager
    {
        private readonly XmlElement _element;
        public XmlNodeManager(XmlElement element) { _element = element; }

        public void SetAttribute(string name, string value) { _element.SetAttribute(name, value); }

        public string GetAttributeString(string name, string defaultValue)
        {
            return _element.HasAttribute(name) ? _element.GetAttribute(name) : defaultValue;
        }
    }
}

namespace SmartX.Common.PortfolioCalculator
{
    public class PortfolioCalculator
    {
        public string PfName { get; set; }
        /// <summary>True for a portfolio that trades under a unified (MO-) account.</summary>
        public bool IsEdpSlave { get; set; }
    }
}

namespace SmartX.Controls
{
    public enum OutputIcon { Info, Warning, Error }
}
