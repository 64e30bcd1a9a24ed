using System;
using System.Runtime.Remoting.Lifetime;

namespace IxmeZo.Utility.ServerUtil
{
    /// <summary>
    /// Lease sponsor that renews nothing: when the lease of a remoted object runs out, it disposes
    /// its target and lets the lease end, so the object releases what it holds once its clients
    /// are gone.
    /// </summary>
    public class DisposingSponsor : ISponsor
    {
        private IDisposable target;

        public DisposingSponsor(IDisposable target)
        {
            this.target = target;
        }

        public TimeSpan Renewal(ILease lease)
        {
            this.target.Dispose();
            return TimeSpan.Zero;
        }
    }
}
