/*
 * Delegators holding their delegate through a WeakReference, so the delegator does not keep it
 * alive; the second also derives from TLEventEmitter.
 */
using System;
using CALTADEX.Kit;

namespace CALTADEX.UIKit.Deprecated
{
    public class WeakDelegator<TDelegate> : IDelegator<TDelegate> where TDelegate : class
    {
        public TDelegate @delegate
        { 
            // Null once the delegate has been collected, or if the target is not a TDelegate.
            get { return _delegate.Target as TDelegate; }
            set { _delegate.Target = value; }
        }

        System.WeakReference _delegate = new System.WeakReference(null);
    }

    public class WeakNotifyingDelegator<TDelegate> : TLEventEmitter, IDelegator<TDelegate> where TDelegate : class
    {
        public TDelegate @delegate
        {
            get { return _delegate.Target as TDelegate; }
            set { _delegate.Target = value; }
        }

        System.WeakReference _delegate = new System.WeakReference(null);
    }
}
