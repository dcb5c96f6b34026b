/*
 * Lists VISA resource descriptions matching an expression, using a temporary default resource
 * manager, one find call and then find-next until the list runs out. Nested finally blocks free
 * the expression string, the 256-byte description buffer and the manager session, even when a call
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Welreto.Visa
{
    /// <summary>
    /// Provides a set of members to access VISA services.
    /// </summary>
    public class VisaServices
    {
        /// <summary>
		/// Gets a list of descriptions for the resources given a filter expression.
        /// </summary>
		/// <param name="expression">
		/// A string that consists of mostly ASCII characters and some special characters.
		/// </param>
		/// <returns>A list of resource descriptions.</returns>
		/// <remarks>
		/// This procedure uses the provided expression to locate resources on a particular interface and then returns
		/// their descriptions. The descriptions are generated in a format understood by <see cref="VisaLib.ViOpen"/>.
		/// </remarks>
        public List<string> FindResources(string expression)
        {
            var resources = new List<string>();

            var ptr = IntPtr.Zero;
            // If opening the manager fails, this throws before any try block, so there is nothing
            // yet to close.
            VisaHelpers.CheckStatus(VisaLib.ViOpenDefaultRM(ref ptr));
            var session = new HandleRef(this, ptr);
            
            try
            {
                // Allocated once and reused for every result.
                var description = Marshal.AllocHGlobal(VisaLib.InstrumentDescriptionSize);

                try
                {
                    VisaStatus ret;
                    IntPtr list = IntPtr.Zero;
                    // ANSI copy of the expression, because ViFindRsrc takes it as a raw pointer.
                    IntPtr expr = Marshal.StringToHGlobalAnsi(expression);

                    try
                    {
                        uint count = 0;
                        // On success the first match is already in description; count receives the
                        // match total, but the loop is driven by status alone.
                        ret = VisaLib.ViFindRsrc(session, expr, ref list, ref count, description);
                    }
                    finally
                    {
                        // The expression is needed only by this call, so it is freed before the
                        // loop starts.
                        Marshal.FreeHGlobal(expr);
                    }

                    // Continues only on exact Success; any other code ends the walk.
                    while (ret == VisaStatus.Success)
                    {
                        // Copies the string up to its first NUL before ViFindNext overwrites the
                        // shared buffer.
                        string resource = Marshal.PtrToStringAnsi(description);
                        resources.Add(resource);

                        // search for next resource
                        ret = VisaLib.ViFindNext(list, description);
                    }

                    // ERROR_RSRC_NFOUND ends the search normally, so a search with no matches
                    // returns an empty list. Other negative codes throw, and non-negative codes
                    // other than Success end the walk quietly.
                    if (ret != VisaStatus.ERROR_RSRC_NFOUND)
                    {
                        VisaHelpers.CheckStatus(ret);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(description);
                }
            }
            finally
            {
                // Runs even after a throw; its status is ignored, and the find list gets no close
                // call of its own.
                VisaLib.ViClose(session);
            }

            return resources;
        }
    }
}
