/*
 * Implementers raise one plain event so subscribers can react to logout.
 */
using System;

namespace CalvoLio.UserControls
{
    public interface ILogout
    {
        event EventHandler OnLogout;
    }
}
