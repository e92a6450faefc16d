/*
 * Holds the trace file name and the command-line key whose presence turns file tracing on.
 */
namespace syneRia
{
    public class Constants
    {
        public static string TraceFileName = "trace.txt";
        public static string CmdArgTrace = "framework_traceEnabled";
    }
}
