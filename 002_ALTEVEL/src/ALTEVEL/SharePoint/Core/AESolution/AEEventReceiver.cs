using System;
using Microsoft.SharePoint;
using ALTEVEL.SharePoint.Core.AELog;

namespace ALTEVEL.SharePoint.Core.AESolution
{
    /// <summary>
    /// Disable the event at all.
    /// Always instantiate the DisableScope class in a using block, so EventFiringEnabled is restored afterwards.
    /// </summary>
    /// <example>
    /// using (new DisabledItemEventsScope())
    /// {
    ///  // invoked Events will be disabled
    /// }
    /// </example>
    /// <remarks>
    /// NEVER USE McGYver-> base.EventFiringEnabled = false;
    /// </remarks>
    public class AEEventReceiver
    {
        public AEEventReceiver()
        {
        }

        ///<summary>
        ///Paketunterstuetzungsklasse fuer EventRecievers
        ///</summary>
        public sealed class DisabledItemEventsScope : SPItemEventReceiver, IDisposable
        {
            /// <summary>
            /// Derives from SPItemEventReceiver only to reach the protected EventFiringEnabled
            /// setting.
            /// </summary>
            public DisabledItemEventsScope()
            {
                // Keeps the prior value so that nested scopes restore the state they found rather
                // than forcing it back to true.
                oldValue = EventFiringEnabled;
                EventFiringEnabled = false;
            }

            public void Dispose()
            {
                // Without Dispose, event firing stays off for the rest of the thread's work, hence
                // the using block.
                EventFiringEnabled = oldValue;
            }

            private readonly bool oldValue;
        }

    }
}
