using Mirora.R3D.LinkSmartDevices.Linksmart.Entities;

namespace Mirora.R3D.LinkSmartDevices.Subscriptions
{
    /// <summary>
    /// What the device manager keeps for a subscribed LinkSmart id: whether its updates raise
    /// events, and the kind of catalogue entry, to look its protocols up again.
    /// </summary>
    internal abstract class Subscription
    {
        protected Subscription(string id, bool throwEvent, LinkSmartType type)
        {
            Id = id;
            ThrowEvent = throwEvent;
            LinksmartType = type;
        }

        public string Id { get; private set; }

        public bool ThrowEvent { get; set; }

        public LinkSmartType LinksmartType { get; private set; }
    }
}
