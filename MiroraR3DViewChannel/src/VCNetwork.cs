/*
 * Keeps this node's own contact and a table of contacts keyed by address, built from announcements
 * heard on VCBus. Initialize reads Name, Description and Address into the own contact, creates the
 * table and subscribes to VCBus.AnnouncementReceived; Dispose unsubscribes and drops the table.
 * The announce calls send the own contact's text to the "ALL" receiver, and incoming ONLINE or
 * OFFLINE announcements add or remove table entries. One lock object guards the table between the
 * event handler and the two lookups, and lookups made before Initialize or after Dispose return
 * PLUGIN_UNINITIALIZED.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirora.R3D.Common;

namespace Mirora.R3D.ViewChannel
{
    class VCNetwork : IAnnouncement, IContactList
    {
        #region Private Fields
        /// <summary>
        /// Set by a successful Initialize; Dispose leaves it in place, so MyContact still returns
        /// the last value after disposal.
        /// </summary>
        private VCContact _myContact;
        /// <summary>
        /// Created in Initialize and set to null in Dispose, so it exists only while _isInitialized
        /// is true.
        /// </summary>
        private Dictionary<String, VCContact> _contactList;
        private Boolean _isInitialized = false;
        /// <summary>
        /// Held around every access to _contactList in the announcement handler and in both
        /// lookups.
        /// </summary>
        private readonly object _lockDictionary = new object();
        #endregion

        #region Public Properties
        public VCContact MyContact
        {
            get { return _myContact; }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Sends "ONLINE;" plus the own contact's ToString text; the receiving handler accepts it
        /// only if that text yields exactly four ';'-separated fields, with the address last. Needs
        /// _myContact, so calling before a successful Initialize throws a NullReferenceException
        /// that is not caught here.
        /// </summary>
        private MethodResult SendOnlineMessage()
        {
            return VCBus.Instance.Send
                (new List<String>() { "ALL" },
                MessageSeverities.ANNOUNCEMENT,
                MessageContentTypes.ANNOUNCEMENT,
                "ONLINE" + ";" + _myContact.ToString());
        }

        /// <summary>
        /// Same as SendOnlineMessage but with OFFLINE; a receiver removes the entry keyed by the
        /// last field.
        /// </summary>
        private MethodResult SendOfflineMessage()
        {
            return VCBus.Instance.Send
                (new List<String>() { "ALL" },
                MessageSeverities.ANNOUNCEMENT,
                MessageContentTypes.ANNOUNCEMENT,
                "OFFLINE" + ";" + _myContact.ToString());
        }

        /// <summary>
        /// Keys are looked up with the capitalized names through the dictionary's own comparer; the
        /// first missing key ends parsing with INVALID_PARAMETER and leaves _myContact untouched. A
        /// null dictionary throws, which Initialize reports as an EXCEPTION result.
        /// </summary>
        private MethodResult ParseSettings(Dictionary<String, String> settings)
        {
            String name;
            if (settings.TryGetValue("Name", out name) == false)
                return new MethodResult((Int32)ErrorCode.INVALID_PARAMETER, "Name parameter not found");

            String description;
            if (settings.TryGetValue("Description", out description) == false)
                return new MethodResult((Int32)ErrorCode.INVALID_PARAMETER, "Description parameter not found");

            String address;
            if (settings.TryGetValue("Address", out address) == false)
                return new MethodResult((Int32)ErrorCode.INVALID_PARAMETER, "Address parameter not found");

            // Argument order is name, description, address; the announcement handler rebuilds
            // contacts in the same order from fields 1 to 3.
            _myContact = new VCContact(name, description, address);
            return new MethodResult((Int32)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
        }

        /// <summary>
        /// Malformed or unexpected content is dropped without changing the table, and any exception
        /// is swallowed.
        /// </summary>
        private void OnAnnouncementReceived(object sender, VCReceivedMessageEventArgs e)
        {
            try
            {
                if (e.Message != null && !String.IsNullOrEmpty(e.Message.Content))
                {
                    // Because && binds tighter than ||, the test below accepts any four-field
                    // message, or a two-field one starting with OFFLINE. Example:
                    // "ONLINE;Cam;Front;node-7" has four fields and "OFFLINE;node-7" two, while a
                    // name containing ';' makes five fields and the message is ignored.
                    String[] parameters = e.Message.Content.Split(';');
                    // A dropped station's last will (VCBus) is the short form "OFFLINE;address".
                    if (parameters.Length == 4 || parameters.Length == 2 && parameters[0] == "OFFLINE")
                    {
                        // A four-field message with any other first word passes the length test
                        // but matches no case.
                        switch (parameters[0])
                        {
                            case "ONLINE":
                                lock (_lockDictionary)
                                {
                                    // A repeated ONLINE for an address already listed is ignored,
                                    // so the first name and description heard for it are kept.
                                    if (_contactList.ContainsKey(parameters[3]) == false)
                                        _contactList.Add(parameters[3],
                                            new VCContact(parameters[1], parameters[2], parameters[3]));
                                }
                                break;
                            case "OFFLINE":
                                lock (_lockDictionary)
                                {
                                    // The last field is the address in both the four-field and
                                    // two-field forms; removing an unknown address does nothing.
                                    _contactList.Remove(parameters[parameters.Length - 1]);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        #endregion

        #region IPlugin
        /// <summary>
        /// A second call while initialized returns PLUGIN_ALREADY_INITIALIZED without re-reading
        /// settings. On a settings error nothing is subscribed and the object stays uninitialized,
        /// so the call can be retried.
        /// </summary>
        public MethodResult Initialize(Dictionary<string, string> settings)
        {
            if (_isInitialized == false)
            {
                try
                {
                    //parse settings
                    MethodResult mr = ParseSettings(settings);
                    if (mr.IsSuccess == false)
                        return mr;

                    //initialize
                    _contactList = new Dictionary<string, VCContact>();
                    
                    // Subscribing only after the table exists keeps the handler from meeting a
                    // null _contactList.
                    VCBus.Instance.AnnouncementReceived += OnAnnouncementReceived;

                    _isInitialized = true;

                    return new MethodResult((Int32)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                }
                catch (Exception ex)
                {
                    return new MethodResult((Int32)ErrorCode.EXCEPTION, ex.ToString());
                }
            }
            else
                return new MethodResult((Int32)ErrorCode.PLUGIN_ALREADY_INITIALIZED, ErrorCode.PLUGIN_ALREADY_INITIALIZED.ToDescriptionString());
        }

        /// <summary>
        /// Unsubscribes before nulling the table so the handler no longer runs against it; calling
        /// when not initialized returns PLUGIN_UNINITIALIZED.
        /// </summary>
        public MethodResult Dispose()
        {
            if (_isInitialized == true)
            {
                try
                {
                    //remove from VCBus
                    VCBus.Instance.AnnouncementReceived -= OnAnnouncementReceived;

                    //reset all
                    _contactList = null;

                    _isInitialized = false;

                    return new MethodResult((Int32)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                }
                catch (Exception ex)
                {
                    return new MethodResult((Int32)ErrorCode.EXCEPTION, ex.ToString());
                }
            }
            else
                return new MethodResult((Int32)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }
        #endregion

        #region IAnnouncement
        /// <summary>
        /// Neither announce call checks _isInitialized; both rely on _myContact set by Initialize.
        /// </summary>
        public MethodResult AnnounceOffline()
        {
            return this.SendOfflineMessage();
        }

        public MethodResult AnnounceOnline()
        {
            return this.SendOnlineMessage();
        }

        #endregion

        #region IContactList
        /// <summary>
        /// addressList stays null on every result other than success.
        /// </summary>
        public MethodResult GetAllContacts(out System.Collections.Generic.IList<IContact> addressList)
        {
            addressList = null;
            if (_isInitialized == true)
            {
                try
                {
                    lock (_lockDictionary)
                    {
                        // The values are copied under the lock, so the caller gets a snapshot that
                        // later announcements do not change.
                        addressList = _contactList.Values.Cast<IContact>().ToList();
                    }

                    return new MethodResult((Int32)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                }
                catch (Exception ex)
                {
                    return new MethodResult((Int32)ErrorCode.EXCEPTION, ex.ToString());
                }
            }
            else
                return new MethodResult((Int32)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }

        /// <summary>
        /// A null address makes TryGetValue throw ArgumentNullException, reported as EXCEPTION; an
        /// unknown address gives CONTACT_NOT_FOUND with contact left null.
        /// </summary>
        public MethodResult GetContactByAddress(string address, out IContact contact)
        {
            contact = null;
            Boolean isExists = false;

            if (_isInitialized == true)
            {
                try
                {
                    VCContact vcContact;

                    lock (_lockDictionary)
                    {
                        isExists = _contactList.TryGetValue(address, out vcContact);
                    }

                    if (isExists == true)
                    {
                        contact = vcContact;
                        return new MethodResult((Int32)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                    }
                    else
                        return new MethodResult((Int32)ErrorCode.CONTACT_NOT_FOUND, ErrorCode.CONTACT_NOT_FOUND.ToDescriptionString());
                }
                catch (Exception ex)
                {
                    return new MethodResult((Int32)ErrorCode.EXCEPTION, ex.ToString());
                }
            }
            else
                return new MethodResult((Int32)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }
        #endregion
    }
}
