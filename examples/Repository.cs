/*
 * Runs one create, read, list, update or delete on a repository entity. The manager is initialized
 * from a configuration file, and the remaining arguments become a parameter dictionary. The result
 * code, message and any returned data are printed before the manager is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mirora.R3D.Common;
using Mirora.R3D.Common.Repositories;

namespace Mirora.R3D.Examples
{
    public static partial class Program
    {
        /// <summary>
        /// repository &lt;config.xml&gt; &lt;create|read|list|update|delete&gt; &lt;entity&gt; [name=value...]:
        /// initializes the repository manager with the configuration, runs one action on the entity
        /// and prints the result code, message and data.
        /// </summary>
        private static int Repository(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: repository <config.xml> <create|read|list|update|delete> <entity> [name=value...]");
                return 2;
            }

            IRepositories manager = new RepositoryManager.RepositoryManager();
            // A failed initialization is kept in result, so the action is skipped and that failure
            // is printed and gives exit code 1.
            MethodResult result = manager.Initialize(File.ReadAllText(args[1]));
            var parameters = new Dictionary<string, string>();
            for (int i = 4; i < args.Length; i++)
            {
                int split = args[i].IndexOf('=');
                // Each argument splits at its first '=', so "a=b=c" gives a="b=c", "flag" gives
                // flag="" and "=x" gives "=x"="". A later repeat of a name replaces the earlier
                // value.
                parameters[split > 0 ? args[i].Substring(0, split) : args[i]] = split > 0 ? args[i].Substring(split + 1) : string.Empty;
            }

            string data = string.Empty;
            // Both start empty so that the printing below works when the action fills neither.
            List<string> entities = new List<string>();
            if (result.IsSuccess)
            {
                switch (args[2])
                {
                    case "create": result = manager.CreateEntity(args[3], parameters); break;
                    case "read": result = manager.ReadEntity(args[3], parameters, out data); break;
                    case "list": result = manager.ReadEntities(args[3], parameters, out entities); break;
                    case "update": result = manager.UpdateEntity(args[3], parameters); break;
                    case "delete": result = manager.DeleteEntity(args[3], parameters); break;
                    default:
                        Console.Error.WriteLine("unknown action '{0}': create, read, list, update or delete", args[2]);
                        // An unknown action returns before Dispose is called.
                        return 2;
                }
            }

            Console.WriteLine("{0}: {1}", result.ReturnCode, result.ReturnMessage);
            if (!string.IsNullOrEmpty(data))
            {
                Console.WriteLine(data);
            }
            entities.ForEach(Console.WriteLine);
            manager.Dispose();
            return result.IsSuccess ? 0 : 1;
        }
    }
}
