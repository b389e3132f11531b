/*
 * xUnit tests run Program.Main with redirected console streams and parse the XML it prints, or
 * call the formatters directly, checking element names, omitted empty sections, parameter
 * directions, exit codes with error text, and the DataSet form of the same description.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using dorbebex.clr2xml;
using Xunit;

// Main writes to Console.Out/Error, which are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dorbebex.clr2xml.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Swaps both console streams for StringWriters around one Main call and restores them in
        /// finally, so a throwing Main still leaves the real console in place for later tests.
        /// </summary>
        static (int code, string output, string error) Run(params string[] args)
        {
            TextWriter oldOut = Console.Out, oldErr = Console.Error;
            StringWriter output = new StringWriter(), error = new StringWriter();
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                int code = Program.Main(args);
                return (code, output.ToString(), error.ToString());
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldErr);
            }
        }

        /// <summary>
        /// First throws when no method has the name, so a missing method fails the test instead of
        /// returning null.
        /// </summary>
        static XElement Method(XElement root, string name)
        {
            return root.Element("methods").Elements("method").First(m => (string)m.Attribute("name") == name);
        }

        [Fact]
        public void ClassIsWrittenWithInterfacesPropertiesAndMethods()
        {
            // Element names are matched case-sensitively, so Class, Properties and Property are
            // capitalised while interfaces, methods and parameters are not; Add's parameters must
            // come in declaration order.
            var (code, output, error) = Run("System.Collections.Hashtable");
            Assert.Equal(0, code);
            Assert.Equal("", error);
            XElement root = XElement.Parse(output);
            Assert.Equal("Class", root.Name.LocalName);
            Assert.Equal("System.Collections.Hashtable", (string)root.Attribute("name"));
            Assert.Contains("System.Collections.IDictionary", root.Element("interfaces").Elements("interface").Select(i => (string)i.Attribute("name")));
            Assert.Contains("Count", root.Element("Properties").Elements("Property").Select(p => (string)p.Attribute("name")));
            Assert.Equal(new[] { "key", "value" }, Method(root, "Add").Element("parameters").Elements("parameter").Select(p => (string)p.Attribute("name")));
        }

        [Fact]
        public void InterfaceIsWrittenWithItsMethods()
        {
            var (code, output, _) = Run("System.IDisposable");
            Assert.Equal(0, code);
            XElement root = XElement.Parse(output);
            Assert.Equal("interface", root.Name.LocalName);
            Assert.Equal("System.IDisposable", (string)root.Attribute("name"));
            // Method throws if Dispose is absent, so reaching NotNull already shows the method was
            // written.
            Assert.NotNull(Method(root, "Dispose"));
        }

        [Theory]
        [InlineData(new[] { "System.Int32" }, "Error does not know type for 'System.Int32'")]
        [InlineData(new[] { "No.Such.Type" }, "Type 'No.Such.Type' is unknown")]
        [InlineData(new[] { "String" }, "Type 'String' is unknown")]
        [InlineData(new string[0], "usage: clr2xml TYPENAME")]
        public void RejectedNamesWriteAnErrorAndNoXml(string[] args, string message)
        {
            // Every rejection exits with 1 and leaves standard output empty; the System.Int32 text
            // is not one of Main's own messages, so it reaches Console.Error from elsewhere, and
            // String shows a name without its namespace is not accepted.
            var (code, output, error) = Run(args);
            Assert.Equal(1, code);
            Assert.Equal("", output);
            Assert.Contains(message, error);
        }

        [Fact]
        public void EmptySectionsAndAccessorsAreLeftOut()
        {
            // Object has no interfaces, fields or properties, and those sections are expected to
            // be left out entirely, not written empty.
            XElement obj = XElement.Parse(Run("System.Object").output);
            Assert.Null(obj.Element("interfaces"));
            Assert.Null(obj.Element("fields"));
            Assert.Null(obj.Element("Properties"));
            XElement table = XElement.Parse(Run("System.Collections.Hashtable").output);
            // Property getters such as get_Count must not appear among methods, and parameterless
            // Clear carries no parameters element.
            Assert.DoesNotContain(table.Element("methods").Elements("method"), m => ((string)m.Attribute("name")).StartsWith("get_"));
            Assert.Null(Method(table, "Clear").Element("parameters"));
        }

        [Fact]
        public void OutParameterIsMarked()
        {
            XElement root = XElement.Parse(Run("System.Version").output);
            // Of Version's TryParse overloads, the one whose first parameter is System.String is
            // picked; its last parameter must be marked out, and some Marshal parameter must show
            // as inout.
            XElement tryParse = root.Element("methods").Elements("method")
                .First(m => (string)m.Attribute("name") == "TryParse" && (string)m.Element("parameters").Elements("parameter").First().Attribute("type") == "System.String");
            Assert.Equal("out", (string)tryParse.Element("parameters").Elements("parameter").Last().Attribute("direction"));
            XElement marshal = XElement.Parse(Run("System.Runtime.InteropServices.Marshal").output);
            Assert.Contains(marshal.Descendants("parameter"), p => (string)p.Attribute("direction") == "inout");
        }

        [Fact]
        public void ConsoleStaysOpenAfterEachType()
        {
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // toDataset runs first on the same formatter, then two formatters write XML in
                // turn; both names appearing shows neither call closes the console writer that the
                // next one uses.
                TypeFormatter version = new ClassFormatter(typeof(Version));
                version.toDataset(new DataSet());
                version.toXML();
                new InterfaceFormatter(typeof(IDisposable)).toXML();
            }
            finally
            {
                Console.SetOut(oldOut);
            }
            Assert.Contains("name=\"System.Version\"", output.ToString());
            Assert.Contains("name=\"System.IDisposable\"", output.ToString());
        }

        static string[] Names(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => r["name"] as string).ToArray();
        }

        [Fact]
        public void DatasetHoldsTheSameDescription()
        {
            // Tables are named after the XML elements, and passing the same DataSet to a second
            // formatter appends rows, so the Class table lists both types in call order.
            DataSet ds = new ClassFormatter(typeof(System.Collections.Hashtable)).toDataset(new DataSet());
            Assert.Equal(new[] { "System.Collections.Hashtable" }, Names(ds.Tables["Class"]));
            Assert.Contains("Add", Names(ds.Tables["method"]));
            Assert.Contains("key", Names(ds.Tables["parameter"]));
            Assert.Contains("value", Names(ds.Tables["parameter"]));
            new ClassFormatter(typeof(Version)).toDataset(ds);
            Assert.Equal(new[] { "System.Collections.Hashtable", "System.Version" }, Names(ds.Tables["Class"]));
            DataSet list = new InterfaceFormatter(typeof(System.Collections.IList)).toDataset(new DataSet());
            Assert.Contains("System.Collections.IList", Names(list.Tables["interface"]));
            Assert.Contains("Insert", Names(list.Tables["method"]));
        }
    }
}
