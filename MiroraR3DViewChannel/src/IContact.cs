/*
 * Describes a contact as three settable strings: name, address and description.
 */
using System;

namespace Mirora.R3D.ViewChannel
{
    public interface IContact
    {
        String Name { get; set; }
        String Address { get; set; }
        String Description { get; set; }
    }
}
