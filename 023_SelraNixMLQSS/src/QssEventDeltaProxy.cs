/*
 * Relays the quarantine store's QssEventDelta event to this object's own subscribers. As a
 * MarshalByRefObject with an infinite lease, it stays reachable for remoting.
 * subscribeToServerEvent attaches it to at most one store, and unsubscribeFromServerEvent detaches
 * it. Each forwarded event reaches every subscriber, and any subscriber whose call throws is
 * dropped.
 */
using System;

namespace SelraNix.ML.QSS
{

    public class QssEventDeltaProxy : MarshalByRefObject
    {
        public event QssEventDeltaHandler QssEventDelta;

        public QssEventDeltaProxy()
        {
            m_qss = null;
        }

        public override object InitializeLifetimeService() 
        { 
            // Returning null designates an infinite non-expiring lease.

            return null; 
        }

        /// <summary>
        /// Returns false and changes nothing when already attached or when qss is null. Switching
        /// stores requires unsubscribing first.
        /// </summary>
        public bool subscribeToServerEvent(IQuarantineStore qss)
        {
            if(m_qss == null && qss != null)
            {
                m_qss = qss;
                m_qss.QssEventDelta += new QssEventDeltaHandler(OnQssEventDelta);

                return true;
            }

            return false;
        }

        public bool unsubscribeFromServerEvent()
        {
            if( m_qss != null)
            {
                // A freshly built delegate removes the earlier one because delegates compare equal
                // by target and method.
                m_qss.QssEventDelta -= new QssEventDeltaHandler(OnQssEventDelta);
                m_qss = null;
                return true;
            }

            return false;
        }

        public void OnQssEventDelta()
        {
            if(QssEventDelta != null)
            {
                QssEventDeltaHandler handler = null;
                // GetInvocationList returns a snapshot, so removing a subscriber inside the loop
                // does not disturb the iteration.
                foreach(Delegate del in QssEventDelta.GetInvocationList())
                {
                    try
                    {
                        handler = (QssEventDeltaHandler)del;
                        handler();
                    }
                    catch (Exception)
                    {
                        // handler still holds the delegate whose call threw, so only that
                        // subscriber is removed and it is not called on later events.
                        QssEventDelta -= handler;
                    }
                }
            }
        }

        private IQuarantineStore m_qss;
    }
}
