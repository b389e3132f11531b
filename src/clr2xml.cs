/*
 * Uses reflection to describe a CLR type found by name as indented XML, listing its interfaces,
 * public fields, properties and methods. GetType asks the type searcher for an exact match and
 * wraps the first result in a class or interface formatter. toXML writes a root element named by
 * the subclass's TypeName, then the four sections in a fixed order, to Out, which is the console
 * unless changed. toDataset reuses toXML by pointing Out at a StringWriter for one call and loads
 * the captured text into the given DataSet.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Reflection;
using System.Diagnostics;
namespace dorbebex.clr2xml
{
    public abstract class TypeFormatter
    {
        System.Type m_type;
        /// <summary>
        /// The default target is the console; toDataset swaps it for a StringWriter for a single
        /// call and then puts it back.
        /// </summary>
        System.IO.TextWriter m_out = System.Console.Out;
        System.Data.DataSet m_ds = new System.Data.DataSet("CLR");
        protected abstract string TypeName { get; }
        System.Type Type
        {
            get { return m_type; }
        }
        System.IO.TextWriter Out
        {
            get { return m_out; }
            set { m_out = value; }
        }
        System.Data.DataSet DataSet
        {
            get { return m_ds; }
            set { m_ds = value; }
        }
        /// <summary>
        /// Only the first item of the enumeration is examined, since every path inside the loop
        /// returns or throws. An empty result returns null, a null item throws, and a type that is
        /// neither a class nor an interface (such as a struct or enum) traces an error and returns
        /// null.
        /// </summary>
        public static TypeFormatter GetType(string typeName, TraceSwitch stch)
        {
            System.Collections.IEnumerable tpEnum = 
                dorbebex.clr.TypeSearcher.GetTypes(typeName,
                    dorbebex.clr.TypeSearcher.GetTypesFlags.ExactMatchOnly, stch);
            foreach (System.Type tp in tpEnum)
            {
                if (tp == null)
                    throw new System.Exception(
                        string.Format("Type '{0}' is unknown", typeName));
                if (tp.IsClass) return new ClassFormatter(tp);
                if (tp.IsInterface) return new InterfaceFormatter(tp);
                Trace.WriteLineIf(stch.TraceError,
                    string.Format("Error does not know type for '{0}'", typeName));
                return null;
            }
            return null;
        }
        /// <summary>
        /// Rejecting null here means every writer method can dereference m_type without checking.
        /// </summary>
        public TypeFormatter(System.Type tp)
        {
            if (tp == null)
                throw new System.Exception("Null type");
            m_type = tp;
        }
        public void WriteInterfaces(XmlWriter tw)
        {
            System.Type[] ifaces = m_type.GetInterfaces();
            // A wrapper element is opened only when there are items, and the closing check repeats
            // the same test, so start and end tags stay balanced and an empty type emits no empty
            // section.
            if( ifaces.Length>0 ) tw.WriteStartElement("interfaces");
            foreach (Type t in ifaces)
            {
                tw.WriteStartElement("interface");
                tw.WriteAttributeString("", "name", "", t.FullName);
                tw.WriteEndElement();
            }
            if (ifaces.Length > 0) tw.WriteEndElement();
        }
        protected void WriteOperations(XmlWriter tw)
        {
            MethodInfo[] methods = m_type.GetMethods();
            // The length includes special-name methods, so a type whose only public methods are
            // property accessors still gets an empty methods element.
            if (methods.Length > 0) tw.WriteStartElement("methods");
            foreach(MethodInfo methodInfo in methods)
            {
                // Special-name methods, such as property accessors and operator methods, are
                // skipped.
                if (methodInfo.IsSpecialName) continue;
                tw.WriteStartElement("method");
                tw.WriteAttributeString("", "name", "", methodInfo.Name);
                tw.WriteAttributeString("", "return", "", methodInfo.ReturnType.FullName);
                ParameterInfo[] pars = methodInfo.GetParameters();
                if( pars.Length > 0 ) tw.WriteStartElement("parameters");
                foreach(ParameterInfo par in pars)
                {
                    tw.WriteStartElement("parameter");
                    tw.WriteAttributeString("", "name", "", par.Name);
                    tw.WriteAttributeString("", "type", "", par.ParameterType.FullName);
                    if (par.IsOptional) tw.WriteAttributeString("", "optional", "", "true");
                    // An in-only parameter gets "in", and an out parameter gets "out", or "inout"
                    // when it is also marked in. A parameter with neither flag gets no direction
                    // attribute.
                    if (par.IsIn && !par.IsOut) tw.WriteAttributeString("", "direction", "", "in");
                    if (par.IsOut) tw.WriteAttributeString("", "direction", "", par.IsIn ? "inout" : "out");
                    if (par.IsRetval) tw.WriteAttributeString("", "direction", "", "ret");
                    tw.WriteEndElement();
                }
                if (pars.Length > 0) tw.WriteEndElement();
                tw.WriteEndElement();
            }
            if (methods.Length > 0) tw.WriteEndElement();
        }
        protected void WriteFields(XmlWriter tw)
        {
            FieldInfo[] fields = m_type.GetFields();
            if (fields.Length > 0) tw.WriteStartElement("fields");
            foreach (FieldInfo fieldInfo in fields)
            {
                tw.WriteStartElement("field");
                tw.WriteCData(fieldInfo.ToString());
                tw.WriteEndElement();
            }
            if (fields.Length > 0) tw.WriteEndElement();
        }
        protected void WriteProperties(XmlWriter tw)
        {
            PropertyInfo[] props = m_type.GetProperties();
            // These element names are capitalised, unlike the other sections, and XML element
            // names and the DataSet tables inferred from them are case-sensitive.
            if (props.Length > 0) tw.WriteStartElement("Properties");
            foreach (PropertyInfo propertyInfo in props)
            {
                tw.WriteStartElement("Property");
                tw.WriteAttributeString("", "name", "", propertyInfo.Name);
                tw.WriteAttributeString("", "type", "", propertyInfo.PropertyType.FullName);
                tw.WriteEndElement();
            }
            if (props.Length > 0) tw.WriteEndElement();
        }
        public void toXML()
        {
            XmlTextWriter tw = new XmlTextWriter(Out);
            tw.Formatting = Formatting.Indented;
            tw.Indentation = 4;
            tw.WriteStartElement(TypeName);
            tw.WriteAttributeString("", "name", "", m_type.FullName);
            tw.WriteAttributeString("", "assembly", "", m_type.Assembly.FullName);
            WriteInterfaces(tw);
            WriteFields(tw);
            WriteProperties(tw);
            WriteOperations(tw);
            // WriteFullEndElement always writes an explicit closing tag, even when no section was
            // written.
            tw.WriteFullEndElement();
            // Flushed, not closed: closing the XmlTextWriter would also close Out, the console.
            tw.Flush();
        }
        public DataSet toDataset(DataSet ds)
        {
            StringWriter sw = new StringWriter();
            TextWriter console = Out;
            Out = sw;
            toXML();
            Out = console;
            // ReadXml infers tables from the element names, so each element kind, such as method
            // or parameter, becomes a table whose rows are linked to their parent element's rows.
            ds.ReadXml(new StringReader(sw.ToString()));
            return ds;
        }
    }
    public class ClassFormatter : TypeFormatter
    {
        public ClassFormatter(System.Type tp) : base(tp) { }
        protected override string TypeName { get { return "Class"; } }
    }
    public class InterfaceFormatter : TypeFormatter
    {
        public InterfaceFormatter(System.Type tp) : base(tp) { }
        protected override string TypeName { get { return "interface"; } }
    }
}
