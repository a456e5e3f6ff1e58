/*
 * A parsed command line: its launch mode plus an argument list.
 */
using System.Collections.Generic;

namespace Velretra.MireZo.Model.App
{
    public class LaunchOption
    {
        public LaunchMode LaunchMode { get; set; }
        public List<string> Arguments { get; set; }
    }
}
