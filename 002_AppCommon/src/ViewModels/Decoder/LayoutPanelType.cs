namespace AppCommon.ViewModels.Decoder
{
    /// <summary>Supported window types</summary>
    public enum LayoutPanelType
    {
        /// <summary>Unspecified window</summary>
        Layout_None = 0,

        /// <summary>1P 1X1</summary>
        Layout_1P_1x1,

        /// <summary>4P 2X2</summary>
        Layout_4P_2x2,

        /// <summary>2P 1x2</summary>
        Layout_2P_1x2,

        /// <summary>3P 1x3</summary>
        Layout_3P_1x3,

        /// <summary>4P 1X4</summary>
        Layout_4P_1x4,

        /// <summary>2P 2X1</summary>
        Layout_2P_2x1,

        /// <summary>3P 1+2</summary>
        Layout_3P_1top_1x2bottom,

        /// <summary>3P 1+2 (2x#1 Top)</summary>
        Layout_3P_1x2top_1bottom,

        /// <summary>2P PIP Top left</summary>
        Layout_2P_pip_TopLeft,

        /// <summary>2P PIP Top right</summary>
        Layout_2P_pip_TopRight,

        /// <summary>2P PIP Bottom left</summary>
        Layout_2P_pip_BottomLeft,

        /// <summary>2P PIP Bottom right</summary>
        Layout_2P_pip_BottomRight,

        /// <summary>Custom</summary>
        Layout_Custom,

        /// <summary>User defined 1, this ID is the first</summary>
        Layout_UserDefined_First = 14,

        /// <summary>User defined 16, this ID is the last</summary>
        Layout_UserDefined_Last = 29
    }
}
