/*
 * Declares one method that takes a list of argument strings and returns a boolean.
 */
using System.Collections.Generic;

namespace Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
