namespace SceneMgr
{
    /// <summary>
    /// 场景节点类型。
    /// </summary>
    public enum SceneNodeType
    {
        /// <summary>
        /// 普通节点。
        /// </summary>
        Normal,
        /// <summary>
        /// 播放相机。
        /// </summary>
        PlayCamera,
        /// <summary>
        /// 镜效体。
        /// </summary>
        Volume_LensEffect
    }
}
