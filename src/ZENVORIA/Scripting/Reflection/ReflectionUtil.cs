using System.Reflection;
using ZENVORIA.Scripting.Attributes;

namespace ZENVORIA.Scripting.Reflection
{
    /// <summary>
    /// Makes an object's marked methods callable from scripts.
    /// </summary>
    public static class ReflectionUtil
    {
        /// <summary>
        /// Binds each method of the target's type that carries a <see cref="ScriptBindingAttribute"/>
        /// into the context's engine scope, under the attribute's name, as a command called on
        /// the target.
        /// </summary>
        public static void BindMethodsByReflection(IScriptContext context, object target)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            foreach (MethodInfo method in target.GetType().GetMethods(flags))
            {
                object[] attributes = method.GetCustomAttributes(typeof(ScriptBindingAttribute), true);
                foreach (ScriptBindingAttribute binding in attributes)
                {
                    string name = string.IsNullOrEmpty(binding.Name) ? method.Name : binding.Name;
                    context.SetAttribute(name, new BoundMethod(target, method), ScriptContext.EngineScope);
                }
            }
        }
    }
}
