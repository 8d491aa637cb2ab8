/*
 * Runs an action on a delegator's delegate only when one is set.
 */
using System;

namespace CALTADEX.Kit
{
    public static class TLEXT_IDelegator
    {
        public static void toDelegate<TProtocol>(this IDelegator<TProtocol> d, Action<TProtocol> a) 
        {
            if (d.@delegate != null)
                a(d.@delegate);
        }
    }
}
