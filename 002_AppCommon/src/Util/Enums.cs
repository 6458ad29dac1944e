namespace AppCommon.Util
{
    /// <summary>
    /// 在线状态：在线、缓慢、无响应、连接丢失、错误、离线。
    /// </summary>
    public enum Accessibility
    {
        /// <summary>
        /// 在线状态
        /// </summary>
        Accessible,
        /// <summary>
        /// 缓慢
        /// </summary>
        PresentSlowToRespond,
        /// <summary>
        /// 无响应
        /// </summary>
        PresentUnresponsive,
        /// <summary>
        /// 连接丢失
        /// </summary>
        Lost,
        /// <summary>
        /// 错误
        /// </summary>
        PresentInError,
        /// <summary>
        /// 离线
        /// </summary>
        Unknown,
    }
    /// <summary>
    /// 码率编码类型
    /// </summary>
    public enum BitRateEncodingType
    {
        /// <summary>
        /// VBR
        /// </summary>
        VariableBitRate,
        /// <summary>
        /// CBR
        /// </summary>
        ConstantBitRate
    }
    /// <summary>
    /// 解码源类型
    /// </summary>
    public enum DecodingSourceType
    {
        /// <summary>
        /// 未知类型
        /// </summary>
        Unknown,
        /// <summary>
        /// 用户定义类型
        /// </summary>
        UserDefined,
        /// <summary>
        /// M2
        /// </summary>
        Maevex2Stream,
        /// <summary>
        /// 手动
        /// </summary>
        Manual,

    }
    /// <summary>
    /// 设备权限类型
    /// </summary>
    public enum DevicePermissions
    {
        /// <summary>
        /// 读 写 权限
        /// </summary>
        ReadWrite,
        /// <summary>
        /// 只读权限
        /// </summary>
        ReadOnly,
        /// <summary>
        /// 无凭据权限
        /// </summary>
        NoCredentials,
        /// <summary>
        /// 未知权限
        /// </summary>
        Unknown
    }
    /// <summary>
    /// 设备状态
    /// </summary>
    public enum DeviceState
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown,
        /// <summary>
        /// 初始化
        /// </summary>
        Initializing,
        /// <summary>
        /// 就绪
        /// </summary>
        Ready,
        /// <summary>
        /// 编码
        /// </summary>
        Encoding,
        /// <summary>
        /// 解码
        /// </summary>
        Decoding,
        /// <summary>
        /// 录制
        /// </summary>
        Recording,
        /// <summary>
        /// 等待连接
        /// </summary>
        AwaitingConnection,
    }
    /// <summary>
    /// 显示输出端口类型
    /// </summary>
    public enum DisplayOutputPort
    {
        /// <summary>
        /// 无：用于单元处于错误状态
        /// </summary>
        None,
        /// <summary>
        /// 单HDMI输出口：应用于2H1V、TXH、RX2S、TXSH
        /// </summary>
        Hdmi,
        /// <summary>
        /// 单VGA输出口：应用于RX1SV-2
        /// </summary>
        Vga,
        /// <summary>
        /// 双显示输出口：应用于RX2H/RX2HV/UCD
        /// </summary>
        Both
    }

    /// <summary>
    /// 拖拽操作后的视图处理接口方法
    /// </summary>
    public interface IDragDrop : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Because the interface extends INotifyPropertyChanged, implementers should raise
        /// PropertyChanged when this flag changes so bound views can update while a drag passes
        /// over the item.
        /// </summary>
        bool UnderPossibleDrop { get; set; }
    }
    /// <summary>
    /// 分组视图处理接口方法接口
    /// </summary>
    public interface IGroupable : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Setting this property should also raise PropertyChanged, since grouped views rely on the
        /// notification from INotifyPropertyChanged to move the item between groups.
        /// </summary>
        string Group { get; set; }
    }
    /// <summary>
    /// 设置项类型
    /// </summary>
    public enum OnBoardingSettingsType
    {
        /// <summary>
        /// 设置白名单
        /// </summary>
        Whitelist,
        /// <summary>
        /// 设置用户账号
        /// </summary>
        UserManagement,
        /// <summary>
        /// 设置管理员密码
        /// </summary>
        SetAdminPassword,
        /// <summary>
        /// 设置可发现性
        /// </summary>
        DevicePossession,
    }
    /// <summary>
    /// 时间同步操作类型
    /// </summary>
    public enum TimeAdjustOperation
    {
        /// <summary>
        /// 系统管理员
        /// </summary>
        System,
        /// <summary>
        /// 用户自定义
        /// </summary>
        UserDefined,
        /// <summary>
        /// 主机作服务端
        /// </summary>
        EnableNetworkTimeProtocolServer,
        /// <summary>
        /// 禁止主机作服务端
        /// </summary>
        DisableNetworkTimeProtocolServer,
        /// <summary>
        /// 保持当前状态
        /// </summary>
        KeepCurrent
    }
}
