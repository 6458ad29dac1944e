namespace AppCommon.ViewModels.Source
{
    using System.Collections.Generic;
    using AppCommon.ViewModels.Decoder;
    using QUALETRO.Types.Decoder;

    /// <summary>
    /// Source of the panel layouts a user defined for the decoders, besides the built-in ones. The
    /// program registers its loader in the IoC container; Refresh reads the layouts again.
    /// </summary>
    public abstract class CustomLayoutLoaderBase
    {
        /// <summary>
        /// The user-defined layouts, as of the last Refresh.
        /// </summary>
        public abstract IEnumerable<UserLayout> UserDefinedLayouts { get; }

        /// <summary>
        /// Reads the layouts again; with force, even when nothing seems to have changed.
        /// </summary>
        public abstract void Refresh(bool force);

        /// <summary>
        /// One user-defined layout: the layout type it is offered as and its panels.
        /// </summary>
        public class UserLayout
        {
            public string Name { get; set; }

            public LayoutPanelType LayoutType { get; set; }

            public CustomVideoLayout CustomVideoLayout { get; set; }
        }

        /// <summary>
        /// The panels of a user-defined layout, each with its region and stacking order.
        /// </summary>
        public class CustomVideoLayout
        {
            public List<VideoPanelSettings> PanelsSettings { get; set; } = new List<VideoPanelSettings>();
        }
    }
}
