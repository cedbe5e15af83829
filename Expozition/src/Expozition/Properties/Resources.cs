using System.Drawing;

namespace Expozition.Properties
{
    internal static class Resources
    {
        /// <summary>The hedge manager's window icon (a blank placeholder).</summary>
        internal static Icon New_New_it
        {
            get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("Expozition.Properties.New_New_it.ico")); }
        }
    }
}
