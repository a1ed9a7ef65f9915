/*
 * Event arguments carrying a name-to-value dictionary, created empty so handlers can add entries
 * without a null check.
 */
using System;
using System.Collections.Generic;

namespace BeltaTia.Module
{
    public class EventArgsGetProps : EventArgs
    {
        public Dictionary<String, Object> Props;

        public EventArgsGetProps()
        {
            Props = new Dictionary<String, Object>();
        }
    }
}
