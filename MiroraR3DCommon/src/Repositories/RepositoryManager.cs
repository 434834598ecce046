using Mirora.R3D.Common.Repositories.FileSystem;
using System;
using System.Collections.Generic;

namespace Mirora.R3D.Common.Repositories
{
    public class RepositoryManager
    {
		/// <summary>
		/// Keyed by the exact static type T. A registration for a base type does not cover derived
		/// types, so each concrete type is registered on its own.
		/// </summary>
		private static Dictionary<Type, RepositoryInfo> repositoryInfoPerType = new Dictionary<Type, RepositoryInfo>();
		private static FileSystemRepositoryManager fsRepositoryManager;

		/// <summary>
		/// Registers the type.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="repositoryType">Type of the repository.</param>
		/// <returns></returns>
		public static RepositoryInfo RegisterType<T>(ProviderTypes repositoryType) where T : class
		{
			RepositoryInfo repositoryInfo = null;

			switch (repositoryType)
			{
				case ProviderTypes.Unknown:
					break;
				case ProviderTypes.FileSystem:
					// One file system manager is created lazily on the first FileSystem
					// registration and is then shared by every registered type.
					if (fsRepositoryManager == null)
					{
						fsRepositoryManager = new FileSystemRepositoryManager();
					}
					repositoryInfo = new FileSystemRepositoryInfo();
					// Dictionary.Add throws ArgumentException if T is registered a second time, so
					// each type may be registered only once. Unknown, DB and Service return null
					// and register nothing.
					repositoryInfoPerType.Add(typeof(T), repositoryInfo);
					break;
				case ProviderTypes.DB:
					break;
				case ProviderTypes.Service:
					break;
			}

			return repositoryInfo;
		}

		/// <summary>
		/// Determines whether [is registered type] [the specified t].
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="info">The information.</param>
		/// <returns>
		///   <c>true</c> if [is registered type] [the specified t]; otherwise, <c>false</c>.
		/// </returns>
		public static bool TryGetRepositoryInfo<T>(out RepositoryInfo info)
		{
			// Matches on typeof(T) exactly, in the same way as RegisterType.
			return repositoryInfoPerType.TryGetValue(typeof(T), out info);
		}

		/// <summary>
		/// Gets the elements.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="providerType">Type of the provider.</param>
		/// <returns></returns>
		public static IEnumerable<RepositoryInfo> GetElements<T>(ProviderTypes providerType)
		{
			switch (providerType)
			{
				case ProviderTypes.Unknown:
					return null;
				case ProviderTypes.FileSystem:
					// Requires an earlier FileSystem RegisterType call, because
					// fsRepositoryManager stays null until then. Every other provider yields null
					// rather than an empty sequence.
					return fsRepositoryManager.GetElements<T>();		
				case ProviderTypes.DB:
					return null;
				case ProviderTypes.Service:
					return null;
				default:
					return null;
			}
		}

		/// <summary>
		/// Gets the specified instance.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="repositoryInfo">The repository information.</param>
		/// <returns></returns>
		public static T Get<T>(RepositoryInfo repositoryInfo) where T: class
		{
			// repositoryInfo must be non-null, since its ProviderType alone picks the backend.
			// Only FileSystem can return an instance.
			switch (repositoryInfo.ProviderType)
			{
				case ProviderTypes.Unknown:
					return null;
				case ProviderTypes.FileSystem:
					return fsRepositoryManager.Get<T>(repositoryInfo);		
				case ProviderTypes.DB:
					return null;
				case ProviderTypes.Service:
					return null;
				default:
					return null;
			}
		}

		/// <summary>
		/// Saves the instance.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="instance">The instance.</param>
		/// <param name="info">The information.</param>
		/// <returns></returns>
		public static MethodResult Save<T>(T instance, RepositoryInfo info) 
		{
			// Stays null for every provider except FileSystem, so callers must handle a null
			// result.
			MethodResult result = null;

			switch (info.ProviderType)
			{
				case ProviderTypes.Unknown:
					break;
				case ProviderTypes.FileSystem:
					result = fsRepositoryManager.Save(instance, info);
					break;
				case ProviderTypes.DB:
					break;
				case ProviderTypes.Service:
					break;
				default:
					break;
			}

			return result;
		}

		/// <summary>
		/// Deletes the specified information.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="info">The information.</param>
		/// <returns></returns>
		public static MethodResult Delete<T>(RepositoryInfo info) 
		{
			MethodResult result = null;

			switch (info.ProviderType)
			{
				case ProviderTypes.Unknown:
					break;
				case ProviderTypes.FileSystem:
					result = fsRepositoryManager.Delete<T>(info);
					break;
				case ProviderTypes.DB:
					break;
				case ProviderTypes.Service:
					break;
				default:
					break;
			}

			return result;
		}


		/// <summary>
		/// Exports the specified instance.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="instance">The instance.</param>
		/// <param name="info">The information.</param>
		/// <param name="destinationFolder"></param>
		/// <returns></returns>
		public static MethodResult Export<T>(T instance, RepositoryInfo info, string destinationFolder = "")
		{
			MethodResult result = null;

			switch (info.ProviderType)
			{
				case ProviderTypes.Unknown:
					break;
				case ProviderTypes.FileSystem:
					result = fsRepositoryManager.Export(instance, info, destinationFolder);
					break;
				case ProviderTypes.DB:
					break;
				case ProviderTypes.Service:
					break;
				default:
					break;
			}

			return result;
		}
    }
}
