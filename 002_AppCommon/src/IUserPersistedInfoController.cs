namespace AppCommon
{
    /// <summary>
    /// 用户持久化信息类接口
    /// </summary>
    public interface IUserPersistedInfoController
    {
        /// <summary>
        /// 应用程序持久化设置的信息
        /// </summary>
        UserPersistedInfo PersistedInfo { get; }

        /// <summary>
        /// 加载持久化应用程序设置信息
        /// </summary>
        /// <returns>bool</returns>
        bool CanLoadPersistedData();

        /// <summary>
        /// 保存应用程序持久化设置信息
        /// </summary>
        /// <returns>bool</returns>
        bool Save();

        /// <summary>
        /// Loads the saved streaming-service settings (keys, server addresses, proxy).
        /// </summary>
        /// <returns>The saved settings, or null when none are saved</returns>
        Maevex2UserPersistedInfo Load();

        /// <summary>
        /// Saves the streaming-service settings.
        /// </summary>
        /// <returns>bool</returns>
        bool Save(Maevex2UserPersistedInfo info);
    }
}
