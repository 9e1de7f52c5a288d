/*
 * Implementers take a list of argument strings and return a bool.
 */
using System.Collections.Generic;

namespace CalvoLio.Utils
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
