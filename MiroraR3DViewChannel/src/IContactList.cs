/*
 * Reads known contacts, either all at once or one by address, returning data through out
 * parameters and status as a MethodResult.
 */
using System.Collections.Generic;
using Mirora.R3D.Common;

namespace Mirora.R3D.ViewChannel
{
    public interface IContactList
    {
        MethodResult GetAllContacts(out IList<IContact> addressList);
        MethodResult GetContactByAddress(string address, out IContact contact);
    }
}
