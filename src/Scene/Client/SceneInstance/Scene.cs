namespace SceneMgr
{

    /// <summary>
    /// 播放状态
    /// </summary>
    /// <remarks>
    /// 播放状态枚举。
    /// </remarks>
    public enum PlayState
    {
        /// <summary>
        /// 未知。
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 正在播放。
        /// </summary>
        Playing = 1,
        /// <summary>
        /// 暂停播放。
        /// </summary>
        Paused = 2
    }
}
