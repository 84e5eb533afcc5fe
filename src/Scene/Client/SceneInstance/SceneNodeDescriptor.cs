using System.Collections.Generic;
using UnityEngine;

namespace SceneMgr
{
    /// <summary>
    /// 场景节点描述。
    /// </summary>
    public class SceneNodeDescriptor
    {
        /// <summary>
        /// 节点的唯一标识。
        /// </summary>
        public string Guid { get; } = System.Guid.NewGuid().ToString();

        /// <summary>
        /// 节点所在的场景。
        /// </summary>
        public Scene Scene { get; set; }

        /// <summary>
        /// 节点类型。
        /// </summary>
        public SceneNodeType Type { get; set; }

        /// <summary>
        /// 节点在Unity场景中的对应物。
        /// </summary>
        public GameObject RealObject { get; set; }

        /// <summary>
        /// 子节点。
        /// </summary>
        public List<SceneNodeDescriptor> Children { get; } = new List<SceneNodeDescriptor>();

        /// <summary>
        /// 节点对象为模型层级的根时，指向该层级的根对象。
        /// </summary>
        public GameObject HierarchyRoot { get; set; }

        /// <summary>
        /// 是否为承载场景的节点（<see cref="SceneDescriptor"/>）。
        /// </summary>
        public virtual bool IsScene
        {
            // Only SceneDescriptor overrides this with true; every other node answers false.
            get { return false; }
        }
    }
}
