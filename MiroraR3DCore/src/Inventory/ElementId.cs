using System;
using System.Linq;

namespace Mirora.R3D.Core.Inventory
{
    public class ElementId : Mirora.R3D.Common.Handle
    {
        #region Constructor
        protected ElementId()
        {
            // create a Guid as ElementId
            id = Guid.NewGuid();
        }

        /// <summary>
        /// The Guid constructor throws on null or malformed input; TryParse relies on that
        /// exception.
        /// </summary>
        protected ElementId(string givenId)
        {
            // create a Guid as ElementId
            id = new Guid(givenId);
        }

        /// <summary>
        /// Try to instantiate an ElementId from an input string
        /// </summary>
        /// <param name="givenId">input string</param>
        /// <param name="handle">ElementId from string</param>
        /// <returns></returns>
        public static bool TryParse(string givenId, out ElementId handle)
        {
            // handle stays null whenever false is returned.
            handle = null;

            // try to parse it
            try
            {
                // parse string into 
                handle = new ElementId(givenId);
                return true;
            }
            catch (Exception)
            {
                // Every exception means a failed parse, including a null input.
                return false;
            }
        }

        /// <summary>
        /// Create an ElementId
        /// </summary>
        /// <returns></returns>
        public static ElementId Create()
        {
            return new ElementId();
        }
        #endregion
    }
}
