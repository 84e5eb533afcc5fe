/*
 * A scene-bearing node that reports loading and deletion to subscribers. BeginLoad marks it as
 * loading. EndLoad clears that flag and raises SceneNodeLoadFinishedEvent with the result.
 * DeleteNode raises SceneNodeBeginDeleteEvent before it unlinks the node and destroys the node's
 * object, so handlers still see the node in the tree with its object intact.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SceneMgr
{
    /// <summary>
    /// 承载场景的节点：场景的根节点，或子场景节点。
    /// </summary>
    public class SceneDescriptor : SceneNodeDescriptor
    {
        public delegate void SceneNodeLoadFinished(SceneNodeDescriptor node, bool isSuccess);
        public event SceneNodeLoadFinished SceneNodeLoadFinishedEvent;

        public delegate void SceneNodeBeginDelete(SceneNodeDescriptor node);
        public event SceneNodeBeginDelete SceneNodeBeginDeleteEvent;

        /// <summary>
        /// 是否正在加载。
        /// </summary>
        public bool IsLoading { get; private set; }

        public override bool IsScene
        {
            get { return true; }
        }

        /// <summary>
        /// 开始加载。
        /// </summary>
        public void BeginLoad()
        {
            IsLoading = true;
        }

        /// <summary>
        /// 结束加载，并通知加载结果。
        /// </summary>
        /// <param name="isSuccess"></param>
        public void EndLoad(bool isSuccess)
        {
            IsLoading = false;
            // IsLoading is already false when handlers run, so a handler that checks it sees the
            // scene as loaded, even when isSuccess is false.
            SceneNodeLoadFinishedEvent?.Invoke(this, isSuccess);
        }

        /// <summary>
        /// 删除节点：先通知，再从所在的子节点列表中移除，并销毁其对应物。
        /// </summary>
        /// <param name="node"></param>
        public void DeleteNode(SceneNodeDescriptor node)
        {
            SceneNodeBeginDeleteEvent?.Invoke(node);

            // A breadth-first walk from this node removes node from every Children list under it,
            // not only from its parent's. Removal happens before a list's children are queued, so
            // the deleted node's own subtree is never visited.
            Queue<SceneNodeDescriptor> nodes = new Queue<SceneNodeDescriptor>();
            nodes.Enqueue(this);
            while (nodes.Count > 0)
            {
                SceneNodeDescriptor current = nodes.Dequeue();
                current.Children.Remove(node);
                current.Children.ForEach(descriptor => nodes.Enqueue(descriptor));
            }

            // Runs even when node was found in no list. Destroying the object also destroys its
            // child objects.
            Object.Destroy(node.RealObject);
        }
    }
}
