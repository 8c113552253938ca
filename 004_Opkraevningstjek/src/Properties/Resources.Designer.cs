namespace Opkraevningstjek.Properties {
    using System.Resources;

    /// <summary>
    /// The program's own images (Resources.resx), read through one ResourceManager.
    /// </summary>
    internal class Resources {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Opkraevningstjek.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static DevExpress.Utils.Svg.SvgImage editnames {
            get { return (DevExpress.Utils.Svg.SvgImage)ResourceManager.GetObject("editnames"); }
        }

        internal static DevExpress.Utils.Svg.SvgImage bo_rules1 {
            get { return (DevExpress.Utils.Svg.SvgImage)ResourceManager.GetObject("bo_rules1"); }
        }
    }
}
