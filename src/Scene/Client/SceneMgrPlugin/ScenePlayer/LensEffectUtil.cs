/*
 * Moves lens effect components from a scene's camera onto the main camera by type name.
 * SearchLensEffect finds the first Camera in the scene root's hierarchy and collects the listed
 * component types it carries. AddLensEffectComponents adds a fresh instance of each type to the
 * target camera and copies its public fields by reflection, and RemoveLensEffectComponents
 * destroys whichever listed types are present. The name list is the only link between adding and
 * removing, so a type must be listed to be removed.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace SceneMgr
{
    /// <summary>
    /// 镜头特效绑定工具。
    /// </summary>
    class LensEffectUtil
    {
        /// <summary>
        /// 镜效组件名称
        /// </summary>
        static List<string> lensEffectComponents = new List<string>() 
        { 
                "UnityStandardAssets.ImageEffects.Bloom",
                "UnityEngine.ScreenSpaceReflectionComponent"       
        };

        public static void AddLensEffectComponents(Camera camera, GameObject sceneRoot)
        {
            if (camera?.gameObject == null)
            {
                return;
            }

            // An empty list, which happens when no camera or no listed component is found, adds
            // nothing.
            List<Component> comList = SearchLensEffect(sceneRoot);
            foreach (Component component in comList)
            {
                CopyComponent(component, camera.gameObject);
                Debug.Log("Camera Add LensEffect: " + component.GetType().ToString());
            }
        }

        public static void RemoveLensEffectComponents(Camera camera)
        {
            if (camera?.gameObject == null)
            {
                return;
            }

            foreach (string type in lensEffectComponents)
            {
                // GetComponent(string) matches by type name and returns null when that type is not
                // attached.
                Component com = camera.gameObject.GetComponent(type);
                if (com != null)
                {
                    // Object.Destroy is deferred to the end of the frame, so the components still
                    // exist if an Add runs in the same frame.
                    Object.Destroy(com);
                }
            }
        }

        public static List<Component> SearchLensEffect(GameObject sceneRoot)
        {
            List<Component> result = new List<Component>();
            // Uses the local recursive helper, so inactive children are searched too.
            Camera rootCamera = GetComponentInChildren<Camera>(sceneRoot);

            if (rootCamera != null)
            {
                GameObject cameraGo = rootCamera.gameObject;
                foreach (string componentName in lensEffectComponents)
                {
                    // Only the first camera found is inspected; effects on other cameras in the
                    // hierarchy are ignored.
                    Component component = cameraGo.GetComponent(componentName);
                    if (component != null)
                    {
                        result.Add(component);
                    }
                }
            }

            return result;
        }

        private static void OutputTypeOfComponent(GameObject go)
        {
            Component[] components = go.GetComponents<Component>();
            foreach (Component component in components)
            {
                Debug.Log(typeof(Component).ToString());
            }
        }

        /// <summary>
        /// 获取组件。
        /// </summary>
        /// <typeparam name="TType"></typeparam>
        /// <param name="objRoot"></param>
        /// <returns></returns>
        private static TType GetComponentInChildren<TType>(GameObject objRoot) where TType : Component
        {
            // The search is depth-first: the object itself, then each child subtree in order.
            // Example: a root with no Camera, child A whose grandchild has one, and child B with
            // one returns A's grandchild.
            TType component = objRoot.GetComponent<TType>();
            if (null == component)
            {
                Transform curTransform = objRoot.transform;
                int iCount = curTransform.childCount;
                for (int i = 0; i < iCount; ++i)
                {
                    component = GetComponentInChildren<TType>(curTransform.GetChild(i).gameObject);
                    if (null != component)
                    {
                        break;
                    }
                }
            }
            return component;
        }


        private static Component CopyComponent(Component original, GameObject destination)
        {
            System.Type type = original.GetType();
            Component copy = destination.AddComponent(type);

            // Copied fields can be restricted with BindingFlags
            System.Reflection.FieldInfo[] fields = type.GetFields();
            foreach (FieldInfo field in fields)
            {
                // Reference-type values end up shared between the original and the copy, not
                // cloned.
                field.SetValue(copy, field.GetValue(original));
            }
            return copy;
        }
    }
}
