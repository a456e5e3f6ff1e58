/*
 * Window procedure signature: handle, message id, two parameters, pointer-sized result.
 */
using System;

namespace Velretra.MireZo.UI.App.Interop
{
    public delegate IntPtr WindowProcedureHandler( IntPtr hwnd, uint uMsg, IntPtr wparam, IntPtr lparam );
}
