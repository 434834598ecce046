/*
 * Describes the configuration XML the client loads: a base URL and a list of entities, each with
 * its methods and their parameters. The nested IRepositories type finds an entity by exact name.
 * Among an entity's methods for an action, it chooses the first whose declared parameters are all
 * supplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mirora.R3D.Common.Serialization;
using Mirora.R3D.RepositoryManager.Exceptions;

namespace Mirora.R3D.RepositoryManager.Cidem
{
    [Serializable]
    [XmlRoot("Configuration")]
    public class Configuration
    {
        #region Properties

        [XmlElement("IRepositories")]
        public IRepositories iRepositories;

        [Serializable]
        public class IRepositories
        {
            /// <summary>
            /// Put in front of every request URL by plain concatenation.
            /// </summary>
            [XmlElement("baseUrl")]
            public string BaseUrl { get; set; }

            [XmlArray("entities")]
            [XmlArrayItem(typeof(Entity), ElementName = "entity")]
            public List<Entity> Entities { get; set; }

            /// <summary>
            /// In base a quanti parametri gli vengono passati seleziona il metodo corrisponente, se non trova una soluzione adeguata ritorna null.
            /// </summary>
            /// <returns>Il metodo che "soddisfa" i parametri passati in chiamata, null se non trova nessun risultato</returns>
            private Method SelectMethodByParameters(List<Method> entityMethods, List<string> parametersNamesToMatch)
            {
                bool result = false;
                int i = 0;

                // Scans in list order and stops at the first method whose declared parameter names
                // are all among the supplied ones; extra supplied names do not matter. With {id,
                // name} supplied, a method declaring {id} matches and one declaring {id, code}
                // does not. A method with no parameters matches anything. No match, or an empty
                // list, gives null.
                while (!result && i < entityMethods.Count)
                {
                    result = !entityMethods[i].ParametersList.Select(param => param.Name).Except(parametersNamesToMatch).Any();
                    if (!result)
                    {
                        i++;
                    }
                }

                return !result ? null : entityMethods[i];
            }

            public Entity GetEntity(string entityName)
            {
                try
                {
                    // Names are compared exactly. Single throws for both zero matches and several
                    // matches, so a duplicated entity name is also reported as not found.
                    return Entities.Single(e => e.Name == entityName);
                }
                catch (InvalidOperationException invalidEx)
                {
                    throw new EntityNotFoundException(entityName, invalidEx);
                }
            }

            public Method GetMethod(Entity entity, Actions operation, List<string> parametersName)
            {
                try
                {                    
                    // Only methods for the requested action are considered, in configuration
                    // order.
                    return SelectMethodByParameters(entity.MethodList.Where(m => m.Action == operation).ToList(), parametersName);
                }
                catch (InvalidOperationException invalidEx)
                {
                    throw new MethodNotFoundException(entity.Name, operation, invalidEx);
                }
            }

            /// <summary>
            /// Static on the nested type, but it returns the whole Configuration root.
            /// </summary>
            public static Configuration Deserialize(string xml)
            {
                return XmlSerializer<Configuration>.Deserialize(xml);
            }
        }

        #endregion Properties
    }
}
