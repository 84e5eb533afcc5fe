// 替身（stand-in）：应用程序其他模块（模块宿主、可播放接口、程序集管理、行为脚本、代理系统）的简易替代。
// 真实模块不在本项目中；这里只有本项目调用的成员，做的是真实的工作。
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tomato.Modularity
{
    /// <summary>
    /// 模块宿主加载的模块。
    /// </summary>
    public interface IModule
    {
        void Initialize(object parameter);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }

        public bool OnDemand { get; set; }
    }
}

namespace CustomTypeInterface
{
    /// <summary>
    /// 随场景播放器播放、暂停、继续、停止的类型。
    /// </summary>
    public interface IPlayable
    {
        void Play();

        void Stop();

        void Pause();

        void Resume();
    }
}

namespace AssemblyManager
{
    /// <summary>
    /// 程序集管理：在已加载的程序集中查找类型。
    /// </summary>
    public class AssemblyMgr
    {
        private static readonly AssemblyMgr instance = new AssemblyMgr();

        private readonly List<Type> filterTypes = new List<Type>();

        public static AssemblyMgr Instance
        {
            get { return instance; }
        }

        public void AddFilterType(Type type)
        {
            if (!filterTypes.Contains(type))
            {
                filterTypes.Add(type);
            }
        }

        /// <summary>
        /// 返回已加载程序集中可赋值给 T 的类型；T 未加为过滤类型时返回空表。
        /// </summary>
        public List<Type> GetClassTypeList<T>()
        {
            if (!filterTypes.Contains(typeof(T)))
            {
                return new List<Type>();
            }
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => typeof(T).IsAssignableFrom(type)).ToList();
        }
    }
}

namespace ActionSystemShell
{
    /// <summary>
    /// 绑定行为脚本的组件；替身没有真实脚本，脚本的开关显示在 enabled 上，初始为关。
    /// </summary>
    public class AgentScriptBinder : UnityEngine.MonoBehaviour
    {
        public AgentScriptBinder()
        {
            enabled = false;
        }

        public void ActiveScript()
        {
            enabled = true;
        }

        public void UnActiveScript()
        {
            enabled = false;
        }
    }
}

namespace AgentSystem
{
    /// <summary>
    /// 代理系统交给 Lua 的组件的基类。
    /// </summary>
    public class AgentComponentBase
    {
    }
}

namespace AgentAttributeInCSharp
{
    /// <summary>
    /// 标记可由 Lua 调用的方法。
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AgentAttriInFunctionAttribute : Attribute
    {
        public LUAACCESSTYPE LuaAccess { get; set; }

        public FUNCNETPRO FuncNetPro { get; set; }
    }

    public enum LUAACCESSTYPE
    {
        All
    }

    public enum FUNCNETPRO
    {
    }
}
