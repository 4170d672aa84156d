using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace ZENVORIA.Scripting.Reflection
{
    /// <summary>
    /// A method together with the object it is called on (none for a static method), called
    /// with script words that are converted to the method's parameter types.
    /// </summary>
    public class BoundMethod
    {
        private readonly object target;
        private readonly MethodInfo method;

        public BoundMethod(object target, MethodInfo method)
        {
            this.target = target;
            this.method = method;
        }

        /// <summary>
        /// Calls the method; parameters left out take their default values. Gives what the
        /// method returns (null for a void method).
        /// </summary>
        public object Invoke(IList<object> args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            if (args.Count > parameters.Length)
            {
                throw new ArgumentException(method.Name + " takes " + parameters.Length + " argument(s), not " + args.Count);
            }
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                if (i < args.Count)
                {
                    values[i] = Convert(args[i], parameters[i].ParameterType);
                }
                else if (parameters[i].HasDefaultValue)
                {
                    values[i] = parameters[i].DefaultValue;
                }
                else
                {
                    throw new ArgumentException(method.Name + " needs the argument '" + parameters[i].Name + "'");
                }
            }
            return method.Invoke(method.IsStatic ? null : target, values);
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            string text = value as string;
            if (text != null)
            {
                if (type.IsEnum)
                {
                    return Enum.Parse(type, text, true);
                }
                if (type == typeof(bool))
                {
                    switch (text.ToLowerInvariant())
                    {
                        case "1": case "on": case "yes": return true;
                        case "0": case "off": case "no": return false;
                    }
                    return bool.Parse(text);
                }
            }
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }
}
