using System;
using System.Diagnostics;
using System.Threading;

namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// Runs UI code so that a fault is written to the trace instead of breaking the page.
    /// </summary>
    public static class TryCatch
    {
        public static void Run(Action code)
        {
            try
            {
                code();
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }
    }
}
