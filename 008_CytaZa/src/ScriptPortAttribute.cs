/*
 * Field attribute holding a port's name and description, both fixed by the constructor, plus a
 * settable visibility flag; ScriptPortCollector treats any field carrying it as a port.
 */
using System;

namespace CytaZa
{
    /// <summary>
    /// 节点端口声明
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ScriptPortAttribute : Attribute
    {
        private string name;
        private string description;
        /// <summary>
        /// Ports stay visible unless IsVisible = false is set where the attribute is applied.
        /// </summary>
        private bool isVisible = true;

        /// <summary>
        /// 端口名称
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// 端口描述
        /// </summary>
        public string Description
        {
            get { return description; }
        }

        /// <summary>
        /// 是否可见
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }

        /// <summary>
        /// 用作节点端口声明
        /// </summary>
        /// <param name="name">端口名称</param>
        /// <param name="description">端口描述</param>
        public ScriptPortAttribute(string name, string description)
        {
            this.name = name;
            this.description = description;
        }
    }
}
