using System;
using System.Collections.Generic;


namespace AppCommon
{
    /// <summary>
    /// 活动目录访问的工厂方法
    /// </summary>
    /// <returns>返回一个活动目录访问实例</returns>
    public delegate IADHelper ADFactory();
    /// <summary>
    /// 活动目录访问接口
    /// 用于域和组访问及凭据校验
    /// </summary>
    public interface IADHelper : IDisposable
    {
        /// <summary>
        /// 域用户身份校验
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        /// <returns>true if user name, password credentials are valid</returns>
        bool Authenticate(string userName, string password);
        /// <summary>
        /// 校验域组身份
        /// </summary>
        /// <param name="groupName">组名</param>
        /// <param name="count">count of users in group</param>
        /// <returns>true if group name is valid</returns>
        string IsGroup(string groupName, out int count);
        /// <summary>
        /// 获取组内成员
        /// </summary>
        /// <param name="dn">组distinguished name</param>
        /// <returns>组内成员列表</returns>
        IEnumerable<DomainUser> GetGroupMembers(string dn);
    }
}
