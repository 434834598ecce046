using System;

namespace Mirora.R3D.ViewChannel
{
    /// <summary>
    /// A station on the channel, as carried by its online/offline announcements.
    /// </summary>
    public class VCContact : IContact
    {
        public VCContact(String name, String description, String address)
        {
            Name = name;
            Description = description;
            Address = address;
        }

        public String Name { get; set; }
        public String Address { get; set; }
        public String Description { get; set; }

        /// <summary>
        /// "name;description;address", the form VCNetwork reads back from an announcement.
        /// </summary>
        public override string ToString()
        {
            return Name + ";" + Description + ";" + Address;
        }
    }
}
