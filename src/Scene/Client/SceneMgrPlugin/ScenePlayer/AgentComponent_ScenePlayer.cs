/*
 * Exposes ScenePlayer.ActiveAcOnSceneNode to the agent system by node GUID. The GUID is resolved
 * by a breadth-first search over each scene's node tree in SceneManager order, and the node found
 * is passed on with the same flags.
 */
using AgentAttributeInCSharp;
using AgentSystem;
using UnityEngine;
namespace SceneMgr
{
    public class AgentComponent_ScenePlayer : AgentComponentBase
    {

        [AgentAttriInFunction(LuaAccess = LUAACCESSTYPE.All, FuncNetPro = default(FUNCNETPRO))]
        public  void ActiveAcOnSceneNode(string nodeGuid, bool isActived, bool force = false, bool isRecursive = true)
        {
            // A null, empty or unmatched GUID ends the call here; only an unmatched one logs a
            // warning.
            SceneNodeDescriptor node = GetSceneNodeDescriptor(nodeGuid);
            if (node == null)
            {
                return;
            }
            ScenePlayer.Instance.ActiveAcOnSceneNode(node, isActived, force, isRecursive);
        }

        public SceneNodeDescriptor GetSceneNodeDescriptor(string nodeGuid)
        {
            if (string.IsNullOrEmpty(nodeGuid))
            {
                return null;
            }

            foreach (Scene scene in SceneManager.Instance.Scenes)
            {
                var allNodes = new System.Collections.Generic.Queue<SceneNodeDescriptor>();
                allNodes.Enqueue(scene.Root);

                while (allNodes.Count > 0)
                {
                    SceneNodeDescriptor node = allNodes.Dequeue();
                    // The first match wins. If a GUID appears in more than one node, the search
                    // returns the one it reaches first, searching scene by scene and breadth-first
                    // within each scene.
                    if (node.Guid.Equals(nodeGuid))
                    {
                        return node;
                    }

                    if (node.Children.Count > 0)
                    {
                        node.Children.ForEach(item => allNodes.Enqueue(item));
                    }
                }
            }

            UnityEngine.Debug.LogWarning("Cann't find SceneNodeDescript by guid : " + nodeGuid);
            return null;
        }
    }
}
