using System;

namespace Mirora.R3D.Common
{
    /// <summary>
    /// Represents a handle a uniquely identifies entities, objects, etc.
    /// </summary>
    public class Handle
    {
        /// <summary>
        /// The unique identifier
        /// </summary>
        protected Guid id;

        /// <summary>
        /// Gets a <see cref="string" /> representation of the unique identifier of this handle.
        /// </summary>
        /// <value>Handle identifier.</value>
        public string ID
        {
            // Guid.ToString gives the lowercase form of 32 hex digits in 8-4-4-4-12 groups with
            // hyphens, 36 characters in all.
            get { return id.ToString(); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Handle" /> class.
        /// </summary>
        protected Handle()
        {
            // A new random Guid, so separately created handles differ in practice.
            id = Guid.NewGuid();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Handle" /> class.
        /// </summary>
        /// <param name="givenId">The given identifier.</param>
        protected Handle(string givenId)
        {
            // Guid accepts several layouts, such as braced or without hyphens. Bad text throws
            // FormatException and null throws ArgumentNullException.
            id = new Guid(givenId);
        }

        /// <summary>
        /// Serves as a hash function for a <see cref="Handle" /> object.
        /// </summary>
        /// <returns>
        /// A hash code for this instance that is suitable for use in hashing
        /// algorithms and data structures such as a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Consistent with Equals, since equal ID strings come from equal Guids.
            return id.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents the current object.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return ID;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        /// <c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            Handle h = obj as Handle;
            if (h == null)
            {
                return false;
            }

            // Compares the normalized strings, so a handle parsed from the braced form and one
            // parsed from the plain form of the same Guid are equal.
            return ID == h.ID;
        }

        /// <summary>
        /// Determines whether two specified instances of <see cref="Handle" /> are equal.
        /// </summary>
        /// <param name="h1">The first <see cref="Handle" />.</param>
        /// <param name="h2">The second <see cref="Handle" />.</param>
        /// <returns><c>true</c> if h1 and h2 are equal; otherwise, <c>false</c>.</returns>
        public static bool operator ==(Handle h1, Handle h2)
        {
            // Also covers the case where both sides are null.
            if (ReferenceEquals(h1, h2))
            {
                return true;
            }

            // Casting to object avoids calling this operator again and recursing.
            if ((object)h1 == null || (object)h2 == null)
            {
                return false;
            }

            return h1.ID == h2.ID;
        }

        /// <summary>
        /// Determines whether two specified instances of <see cref="Handle" /> are not equal.
        /// </summary>
        /// <param name="h1">The first <see cref="Handle" />.</param>
        /// <param name="h2">The second <see cref="Handle" />.</param>
        /// <returns><c>true</c> if h1 and h2 are not equal; otherwise, <c>false</c>.</returns>
        public static bool operator !=(Handle h1, Handle h2)
        {
            return !(h1 == h2);
        }

        /// <summary>
        /// Tries to the parse the specified handle string.
        /// </summary>
        /// <param name="givenId">The given handle's id.</param>
        /// <param name="handle">An output <see cref="Handle" />.</param>
        /// <returns>
        /// <c>true</c> if the specified id is valid and the handle is successfully created; otherwise <c>false</c>.
        /// </returns>
        public static bool TryParse(string givenId, out Handle handle)
        {
            // On failure the handle stays null and no exception escapes.
            handle = null;

            try
            {
                handle = new Handle(givenId);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a new <see cref="Handle" /> object.
        /// </summary>
        /// <returns>A <see cref="Handle" />.</returns>
        public static Handle Create()
        {
            return new Handle();
        }
    }
}
