using Mirora.R3D.LinkSmartDevices.Linksmart.Entities;
using Mirora.R3D.LinkSmartDevices.Polling;

namespace Mirora.R3D.LinkSmartDevices.Subscriptions
{
    /// <summary>
    /// A REST resource polled by its own manager; LastValue is the last value an event was raised
    /// for.
    /// </summary>
    internal class RestSubscription : Subscription
    {
        public RestSubscription(string id, bool throwEvent, PollingManager manager, LinkSmartType type)
            : base(id, throwEvent, type)
        {
            Manager = manager;
        }

        public PollingManager Manager { get; private set; }

        public string LastValue { get; set; }
    }
}
