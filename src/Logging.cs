using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Box.GlobalLibrary
{
    // The add-in's log, written to System.Diagnostics.Trace.
    public static class Logging
    {
        public static void LogException(Exception e, string message)
        {
            Trace.TraceError("{0}: {1}", message, e);
        }

        public static void LogException(Exception e, string message, string location)
        {
            Trace.TraceError("{0}: {1}: {2}", location, message, e);
        }

        public static void LogDebug(string format, params object[] args)
        {
            Trace.WriteLine(string.Format(format, args), "Debug");
        }

        // Names the method that is level frames up the stack (1 is the caller) as Class.Method.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetModuleAndMethodName(int level)
        {
            MethodBase method = new StackFrame(level).GetMethod();
            return method.DeclaringType.Name + "." + method.Name;
        }
    }
}
