/*
 * Connects the plug-in host to gesture messages that arrive through the middleware device manager.
 * Initialize reads the provider id from the configuration and takes the device manager from
 * PluginLoader. StartDetect then subscribes to that provider and attaches a message handler, and
 * StopDetect or Dispose undo both. Each received message is parsed from XML into a
 * GestureDetectedEvent and raised again through GestureDetected. The two flags enforce the call
 * order: StartDetect needs Initialize, and a failed subscribe or unsubscribe leaves the flags as
 * they were, so the call can be repeated.
 */
using System;
using System.Collections.Generic;
using Mirora.R3D.Common.Devices;
using Mirora.R3D.Common.GestureRecognition;
using Mirora.R3D.Common;
using Mirora.R3D.Core.Plugin;

namespace Mirora.R3D.GestureRecognitionPlugin
{
    public class DetectorListener : IGestureRecognition
    {
        #region [ IGestureRecognition interface implementation ]

        /// <summary>
        /// Raised once for each message received while detection is started, with a null sender;
        /// the arguments are null when the message could not be parsed.
        /// </summary>
        public event EventHandler GestureDetected;
        /// <summary>
        /// Set by Initialize and used for both Subscribe and Unsubscribe, so the provider that is
        /// released is the one that was subscribed.
        /// </summary>
        private string _providerId = string.Empty;
        /// <summary>
        /// Stays assigned after Dispose, so a StopDetect call made afterwards returns
        /// ALREADY_STOPPED rather than PLUGIN_UNINITIALIZED.
        /// </summary>
        private IDevices _deviceManager;
        bool _isStarted, _isInitialized;

        /// <summary>
        /// Performs all needed initialization operations
        /// configurationParameters MUST contain the key "GestureRecognitionId"
        /// </summary>
        /// <param name="configurationParameters">configuration parameters</param>
        /// <returns>CompletionStatus</returns>
        public MethodResult Initialize(Dictionary<string, string> configurationParameters)
        {
            if (!_isInitialized)
            {
                // When the key is missing, TryGetValue writes null into _providerId and the
                // plug-in stays uninitialized, so Initialize can be called again with corrected
                // parameters.
                if (!configurationParameters.TryGetValue("GestureRecognitionId", out _providerId))
                    return new MethodResult((int)ErrorCode.PROVIDER_ID_PARAM_MISSING, ErrorCode.PROVIDER_ID_PARAM_MISSING.ToDescriptionString());

                if ((_deviceManager = PluginLoader.MiddlewareIntegration) == null)
                    return new MethodResult((int)ErrorCode.DEVICE_MANAGER_NULL, ErrorCode.DEVICE_MANAGER_NULL.ToDescriptionString());

                _isInitialized = true;

                return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
            }
            // The configuration is not read again here, so a different provider id takes effect
            // only after Dispose and a new Initialize.
            return new MethodResult((int)ErrorCode.PLUGIN_ALREADY_INITIALIZED, ErrorCode.PLUGIN_ALREADY_INITIALIZED.ToDescriptionString());

        }

        /// <summary>
        /// Performs all needed stop operations
        /// </summary>
        /// <returns>CompletionStatus</returns>
        public MethodResult Dispose()
        {
            if (_isInitialized)
            {
                // A failed unsubscribe of a running detection is returned and keeps the plug-in
                // initialized, so Dispose can be retried; detection never started is no failure.
                MethodResult stopResult = StopDetect();
                if (_isStarted)
                    return stopResult;
                _isInitialized = false;

                return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
            }

            return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }

        /// <summary>
        /// Starts gesture recognition
        /// </summary>
        /// <returns>CompletionStatus</returns>
        public MethodResult StartDetect()
        {
            if (_isInitialized)
            {
                if (!_isStarted)
                {
                    // The handler is attached only after a successful subscribe. On failure the
                    // subscribe result is returned unchanged and detection stays stopped.
                    MethodResult result = _deviceManager.Subscribe(_providerId);
                    if (result.IsSuccess)
                    {
                        _deviceManager.MessagePublishedReceived += new EventHandler<ReceivedMessageEventArgs>(_deviceManager_MessagePublishedReceived);
                        _isStarted = true;
                    }

                    return result;
                }

                return new MethodResult((int)ErrorCode.ALREADY_STARTED, ErrorCode.ALREADY_STARTED.ToDescriptionString());
            }

            return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }       

        /// <summary>
        /// Stops gesture recognition
        /// </summary>
        /// <returns>CompletionStatus</returns>
        public MethodResult StopDetect()
        {
            if (_deviceManager != null)
            {
                if (_isStarted)
                {
                    MethodResult result = _deviceManager.Unsubscribe(_providerId);
                    if (result.IsSuccess)
                    {
                        // A new delegate instance still removes the earlier one, because delegates
                        // compare equal by target and method. If it were not removed, a later
                        // StartDetect would attach a second handler and GestureDetected would fire
                        // twice per message.
                        _deviceManager.MessagePublishedReceived -= new EventHandler<ReceivedMessageEventArgs>(_deviceManager_MessagePublishedReceived);
                        _isStarted = false;
                    }

                    return result;
                }

                return new MethodResult((int)ErrorCode.ALREADY_STOPPED, ErrorCode.ALREADY_STOPPED.ToDescriptionString());
            }
            
            return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }

        #endregion

        /// <summary>
        /// Events fired to notify subscribers about the received notification
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event arguments</param>
        void _deviceManager_MessagePublishedReceived(object sender, ReceivedMessageEventArgs e)
        {
            GestureDetectedEvent gestureEvent = null;
            gestureEvent = ParseMessage(e.Message);

            if (GestureDetected != null)
                GestureDetected(null, gestureEvent);
        }

        /// <summary>
        /// Parse of the gesture event message
        /// </summary>
        /// <param name="xml">The received gesture message in xml-format</param>
        /// <returns>GestureEvent containing the gesture information</returns>
        private GestureDetectedEvent ParseMessage(string xml)
        {
            // Any failure from Deserialize becomes null, whether the XML is malformed or an
            // element is missing, so a bad message does not raise an exception from parsing.
            try
            {
                return GestureDetectedEvent.Deserialize(xml);
            }
            catch (Exception)
            {                
                return null;
            }
        }
    }
}
