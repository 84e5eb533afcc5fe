// 替身（stand-in）：Unity 引擎 UnityEngine 的简易替代，不是真实的引擎。
// 只含本项目调用的成员与启动、测试搭建场景所需的少数成员；没有渲染与帧循环，
// 引擎对 Start、Update 的调用由宿主通过 SendMessage 代为发出。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// 引擎对象的基类。与 Unity 相同，已销毁的对象与 null 比较时相等。
    /// </summary>
    public class Object
    {
        private bool destroyed;

        public string name { get; set; }

        /// <summary>
        /// Destroys at once through DestroyImmediate, unlike Unity, which delays Destroy until the
        /// end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            DestroyImmediate(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            obj.destroyed = true;
            obj.OnDestroyed();
        }

        internal virtual void OnDestroyed()
        {
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = ReferenceEquals(a, null) || a.destroyed;
            bool bIsNull = ReferenceEquals(b, null) || b.destroyed;
            return aIsNull || bIsNull ? aIsNull && bIsNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get; private set; } = true;

        public string tag { get; set; } = "Untagged";

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// 按类型全名或类型名查找组件。
        /// </summary>
        public Component GetComponent(string type)
        {
            return components.FirstOrDefault(component => component.GetType().FullName == type || component.GetType().Name == type);
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        /// <summary>
        /// 返回自身及所有子孙对象上的组件。
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            // Includes components on inactive objects, unlike Unity, whose default
            // GetComponentsInChildren skips inactive game objects.
            return GetComponents<T>().Concat(Enumerable.Range(0, transform.childCount)
                .SelectMany(i => transform.GetChild(i).gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// 调用本对象每个 MonoBehaviour 上的同名方法（公开或非公开），代替引擎的消息。
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                // A behaviour without the method is silently skipped, unlike Unity, whose default
                // SendMessage logs an error when no receiver is found.
                MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                method?.Invoke(behaviour, null);
            }
        }

        internal override void OnDestroyed()
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(transform.GetChild(i).gameObject);
            }
            transform.SetParent(null);
            foreach (Component component in components.ToArray())
            {
                DestroyImmediate(component);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal override void OnDestroyed()
        {
            gameObject.components.Remove(this);
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>
        /// worldPositionStays is ignored because there is no position to keep, unlike Unity, which
        /// uses it to preserve or reset world placement.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> allCameras = new List<Camera>();

        public Camera()
        {
            allCameras.Add(this);
        }

        /// <summary>
        /// 第一个已启用且对象标记为 "MainCamera" 的相机。
        /// </summary>
        public static Camera main
        {
            get { return allCameras.FirstOrDefault(camera => camera != null && camera.enabled && camera.gameObject.tag == "MainCamera"); }
        }

        public float fieldOfView { get; set; } = 60f;

        /// <summary>
        /// 复制另一相机的设置（不含 enabled）。
        /// </summary>
        public void CopyFrom(Camera other)
        {
            // Copies only fieldOfView, unlike Unity, whose CopyFrom copies all of the other
            // camera's settings.
            fieldOfView = other.fieldOfView;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    /// <summary>
    /// 镜效组件（后处理栈中的屏幕空间反射）。
    /// </summary>
    public class ScreenSpaceReflectionComponent : MonoBehaviour
    {
        public float intensity = 1f;
    }
}

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// 镜效组件（标准资源中的泛光）。
    /// </summary>
    public class Bloom : UnityEngine.MonoBehaviour
    {
        public float bloomIntensity = 0.5f;
    }
}
