using AssemblyManager;
using CustomTypeInterface;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace SceneMgr
{
    /// <summary>
    /// 加载类型<see cref="CustomTypeInterface.IPlayable"/>
    /// </summary>
    class PlayableTypeLoader
    {
        /// <summary>
        /// 返回单例的<see cref="PlayableTypeLoader"/>,继承自<see cref="object"/>。
        /// </summary>
        public static PlayableTypeLoader Instance
        {
            get
            {
                // Double-checked creation. The instance field is volatile for the unlocked first
                // check.
                if (instance == null)
                    lock (locker) { if (instance == null) { instance = new PlayableTypeLoader(); } }
                return instance;
            }
        }

        /// <summary>
        /// 返回类型为<see cref="CustomTypeInterface.IPlayable"/>的列表。
        /// </summary>
        public List<IPlayable> LoadedPlayableObjects
        {
            get
            {
                // An empty list triggers a rescan on every access, so with no IPlayable types the
                // assemblies are scanned each time.
                if (loadedPlayableObjects == null || loadedPlayableObjects.Count == 0)
                    LoadPlayableObjects();
                return loadedPlayableObjects;
            }
        }

        /// <summary>
        /// 加载类型<see cref="CustomTypeInterface.IPlayable"/>
        /// </summary>
        public void LoadPlayableObjects()
        {
            Debug.Log("Start to load IPlayable types...");
            AssemblyMgr.Instance.AddFilterType(typeof(IPlayable));
            // Results are appended without clearing the list first, so calling this again adds
            // each type a second time.
            foreach (Type type in AssemblyMgr.Instance.GetClassTypeList<IPlayable>())
            {
                if (type.IsInterface)
                {
                    continue;
                }

                // A public property whose type is the class itself is treated as a singleton
                // accessor. It is read with a null target, that is, as a static property.
                PropertyInfo propertyInfo = GetInstanceProperty(type);
                if (propertyInfo != null)
                    loadedPlayableObjects.Add(propertyInfo.GetValue(null, null) as IPlayable);
                else
                    loadedPlayableObjects.Add(Activator.CreateInstance(type) as IPlayable);
                Debug.Log("Type : " + type.FullName + " has been loaded.");
            }

            Debug.Log("All IPlayable types are loaded.");
        }

        /// <summary>
        /// 获取类型中返回自身类型的属性（单例属性）。
        /// </summary>
        /// <param name="type">指定类型。</param>
        /// <returns>返回<see cref="PropertyInfo"/>。</returns>
        private PropertyInfo GetInstanceProperty(Type type)
        {
            PropertyInfo[] propertyArray = type.GetProperties();
            foreach (var propertyInfo in propertyArray)
            {
                // The first matching property, in GetProperties order, is used.
                if (propertyInfo.PropertyType == type)
                    return propertyInfo;
            }
            return null;
        }
        /// <summary>
        /// 单例加载锁<see cref="object"/>。
        /// </summary>
        private static readonly object locker = new object();
        /// <summary>
        /// 单例加载的实例<see cref="PlayableTypeLoader"/>。
        /// </summary>
        private static volatile PlayableTypeLoader instance = null;
        private List<IPlayable> loadedPlayableObjects = new List<IPlayable>();
    }
}
