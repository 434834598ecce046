/*
 * Describes a device layer that addresses each data provider by a string id. Callers initialize
 * it, register or add providers, then read, write, query status and subscribe per provider id.
 * Every call reports its outcome as a MethodResult, and values come back through out parameters.
 * Published messages arrive through the event.
 */
using System.Collections.Generic;
using Mirora.R3D.Common.Tracers;
using Mirora.R3D.Common.Graph;

namespace Mirora.R3D.Common.Devices
{
    public interface IDevices
    {
        event System.EventHandler<ReceivedMessageEventArgs> MessagePublishedReceived;
        /// <summary>
        /// This overload takes the provider map at initialization; otherwise RegisterDataProviders
        /// takes the same map on its own.
        /// </summary>
        MethodResult Initialize(string configurationFile, Dictionary<string, string> dataProvidersInfoList);
        MethodResult Initialize(string configurationFile);
        MethodResult RegisterDataProviders(Dictionary<string, string> dataProvidersInfoList);
        MethodResult Dispose();
        MethodResult AddDataProvider(string providerId, string xml);
        MethodResult RemoveDataProvider(string providerId);
        MethodResult GetStatus(string providerId, out DeviceStatus status);
        MethodResult GetData(string providerId, out string value);
        MethodResult SetData(string providerId, string data);
        MethodResult Subscribe(string providerId);
        MethodResult Unsubscribe(string providerId);
    }
}
