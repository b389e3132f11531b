using System;
using System.Reflection;
using System.Diagnostics;
namespace dorbebex.clr
{
    /// <summary>
    /// Finds types by name among the assemblies loaded in the running program.
    /// </summary>
    public class TypeSearcher
    {
        public enum GetTypesFlags
        {
            ExactMatchOnly
        }
        /// <summary>
        /// Every type whose full name is exactly typeName, in the order found; empty when none matches.
        /// </summary>
        public static System.Collections.IEnumerable GetTypes(string typeName, GetTypesFlags flags, TraceSwitch stch)
        {
            System.Collections.ArrayList found = new System.Collections.ArrayList();
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (System.Type tp in asm.GetTypes())
                    if (tp.FullName == typeName) found.Add(tp);
            }
            return found;
        }
    }
}
