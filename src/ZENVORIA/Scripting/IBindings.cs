using System.Collections.Generic;

namespace ZENVORIA.Scripting
{
    /// <summary>
    /// Named values that scripts see: the attributes of one scope of a script context.
    /// </summary>
    public interface IBindings : IDictionary<string, object>
    {
    }
}
