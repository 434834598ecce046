/*
 * Turns an XML gesture message into immutable event arguments that carry four string values.
 * Deserialize loads the text into an XmlDocument, takes the first ID, Gesture, SourceID and
 * TimeStamp element found anywhere in it, and passes their text to the constructor. The properties
 * return only what the constructor stored.
 */
using System;
using Mirora.R3D.Common.GestureRecognition;
using System.Xml;

namespace Mirora.R3D.GestureRecognitionPlugin
{
    public class GestureDetectedEvent : EventArgs, IGestureDetectedEvent
    {
        private string _eventId;
        private string _gestureId;
        private string _sourceId;
        private string _timestamp;

        /// <summary>
        /// Stores the values as given, with no checks, so any of them may be null.
        /// </summary>
        public GestureDetectedEvent(string eventId, string gestureId, string sourceId, string timestamp)
        {
            _eventId = eventId;
            _gestureId = gestureId;
            _sourceId = sourceId;
            _timestamp = timestamp;
        }

        /// <summary>
        /// Deserializes the specificated xml message
        /// </summary>
        /// <param name="xml">Xml string to deserialize</param>
        /// <returns> Gesture event</returns>
        public static GestureDetectedEvent Deserialize(string xml)
        {
            try
            {
                string eventId, gestureId, sourceId, timestamp;

                XmlNode node = null;
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, external DTDs or entities that the message references are not
                // fetched while it loads.
                xmlDocument.XmlResolver = null;
                
                xmlDocument.LoadXml(xml);

                // The ".//" path searches every depth and returns the first match in document
                // order. For example, <ID>7</ID> at the root and
                // <Msg><Head><ID>7</ID></Head></Msg> both give "7". InnerText joins the text of
                // all descendants.
                if ((node = xmlDocument.SelectSingleNode(".//ID")) == null)
                  throw new Exception("Can't find ID node");
                eventId = node.InnerText;

                if ((node = xmlDocument.SelectSingleNode(".//Gesture")) == null)
                    throw new Exception("Can't find Gesture node");
                gestureId = node.InnerText;

                if ((node = xmlDocument.SelectSingleNode(".//SourceID")) == null)
                    throw new Exception("Can't find SourceID node");
                sourceId = node.InnerText;

                if ((node = xmlDocument.SelectSingleNode(".//TimeStamp")) == null)
                    throw new Exception("Can't find TimeStamp node");
                // The timestamp is kept as raw text, with no date parsing or format check.
                timestamp = node.InnerText;

                return new GestureDetectedEvent(eventId, gestureId, sourceId, timestamp);
            }
            catch (Exception ex)
            {
                // Every failure, including the throws above and any error from LoadXml, leaves
                // here as an exception; ParseMessage in DetectorListener turns it into null.
                throw ex;
            }
        }

        #region [ IGestureDetectedEvent implementations ]

        /// <summary>
        /// Returns the event identifier
        /// </summary>
        /// <value>The event identifier</value>
        public string EventId
        {
            get { return _eventId; }
        }

        /// <summary>
        /// Returns the gesture identifier
        /// </summary>
        /// <value>The gesture identifier</value>
        public string GestureId
        {
            get { return _gestureId; }
        }

        /// <summary>
        /// Returns the source identifier
        /// </summary>
        /// <value>The source identifier</value>
        public string SourceId
        {
            get { return _sourceId; }
        }

        /// <summary>
        /// Returns the timestamp
        /// </summary>
        /// <value>The timestamp</value>
        public string Timestamp
        {
            get { return _timestamp; }
        }

        #endregion
    }
}
