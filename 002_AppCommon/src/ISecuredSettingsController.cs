namespace AppCommon
{
    /// <summary>
    /// 定义了访问本地设备上的用户管理和白名单文件的必要操作
    /// </summary>
    public interface ISecuredSettingsController
    {
        /// <summary>
        /// 加载本地设备的用户管理和白名单设置
        /// </summary>
        /// <returns>用户管理和白名单设置</returns>
        SecuredSettings Load();
        /// <summary>
        /// 保存用户管理和白名单设置到本地设备
        /// </summary>
        /// <param name="settings">用户管理和白名单设置类的实例</param>
        /// <returns>返回是否成功</returns>
        bool Save(SecuredSettings settings);
    }
}
