using System;
using System.Diagnostics;
using System.Reflection;

namespace Raldator
{
    /// <summary>
    /// Writes the library's trace to System.Diagnostics.Trace, each line led by the calling class
    /// and method.
    /// </summary>
    public static class FenveviaTracer
    {
        public static void Trace(String _strFormat, params object[] _args)
        {
            MethodBase mb = new StackFrame(1).GetMethod();

            // The formats start with "(" because the method name comes right before them.
            System.Diagnostics.Trace.WriteLine(mb.DeclaringType.Name + "." + mb.Name + String.Format(_strFormat, _args));
        }

        public static void Error(Exception _ex)
        {
            System.Diagnostics.Trace.TraceError(_ex.ToString());
        }
    }
}
