/*
 * Subscription base fixed to level 1, so its SymbolKey ends in ":1".
 */
using MdcCSApi;

namespace MdcQM
{
    public abstract class WorkSubscribeL1Local : WorkSubscribeLocalBase
    {
        public WorkSubscribeL1Local()
            : base(1)
        {
            ;
        }
    }
}
