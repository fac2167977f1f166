using System.Collections.Generic;

namespace Pelteno.ContainerManager.AttributeSets
{
    /// <summary>
    /// Named attributes. Numbers are kept as boxed long.
    /// </summary>
    public abstract class AttributeSet
    {
        public abstract object getAttribute(string name);

        public abstract void setAttribute(string name, object value);

        public abstract IEnumerable<string> getAttributeNames();

        public string getStringAttribute(string name)
        {
            return getAttribute(name) as string;
        }
    }
}
