using System;

namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// EventArgs with additional data used by OnDispose event.
    /// </summary>
    public class DisposeEventArgs : EventArgs
    {
        /// <summary>
        /// Item is the object passed with the dispose notification; it may be null.
        /// </summary>
        public DisposeEventArgs(object item)
        {
            Item = item;
        }
        public object Item { get; set; }
    }
}
