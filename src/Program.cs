/*
 * Main checks for a type name, asks TypeFormatter for a formatter with error-level tracing, and
 * prints its XML, exiting 0, or 1 on a usage error or an unknown type.
 */
using System;
using System.Diagnostics;
namespace dorbebex.clr2xml
{
    /// <summary>
    /// The start: clr2xml TYPENAME writes the type's public surface as XML on the console.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: clr2xml TYPENAME");
                return 1;
            }
            TraceSwitch stch = new TraceSwitch("clr2xml", "clr2xml tracing");
            stch.Level = TraceLevel.Error;
            // Passing true sends trace output to standard error, keeping it apart from the XML on
            // standard output.
            Trace.Listeners.Add(new ConsoleTraceListener(true));
            TypeFormatter fmt = TypeFormatter.GetType(args[0], stch);
            if (fmt == null)
            {
                Console.Error.WriteLine("Type '{0}' is unknown", args[0]);
                return 1;
            }
            fmt.toXML();
            return 0;
        }
    }
}
