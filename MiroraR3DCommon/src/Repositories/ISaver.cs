namespace Mirora.R3D.Common.Repositories
{
    /// <typeparam name="T"></typeparam>
    public interface ISaver<T>
    {
        /// <summary>
        /// Saves the specified instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="alternativeName">Alternative name for the file</param>
        MethodResult Save(T instance, string alternativeName = "");
    }
}
