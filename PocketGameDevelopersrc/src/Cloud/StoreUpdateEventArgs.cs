/*
 * Carries an in-app purchase store to event handlers, read-only after construction.
 */
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;
using System;

namespace PocketGameDeveloper.src.Cloud
{
    public class StoreUpdateEventArgs : EventArgs
    {
        public IAPExpandedStore Store { get; private set; }

        public StoreUpdateEventArgs(IAPExpandedStore store)
        {
            Store = store;
        }
    }
}
