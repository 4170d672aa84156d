using System;

namespace ZENVORIA.Scripting.Attributes
{
    /// <summary>
    /// Marks a method as a script command under the given name
    /// (see ReflectionUtil.BindMethodsByReflection).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public class ScriptBindingAttribute : Attribute
    {
        private readonly string name;

        public ScriptBindingAttribute(string name)
        {
            this.name = name;
        }

        /// <summary>The command name scripts call the method by.</summary>
        public string Name { get { return name; } }
    }
}
