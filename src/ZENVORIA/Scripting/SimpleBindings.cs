using System.Collections.Generic;

namespace ZENVORIA.Scripting
{
    /// <summary>
    /// Bindings held in a dictionary.
    /// </summary>
    public class SimpleBindings : Dictionary<string, object>, IBindings
    {
    }
}
