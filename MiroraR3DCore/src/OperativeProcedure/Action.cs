using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mirora.R3D.Core.Inventory;
using System.Xml.Linq;
using Mirora.R3D.Core.Edit;
using Mirora.R3D.Core.OperativeProcedure.Managers;

namespace Mirora.R3D.Core.OperativeProcedure 
{
   /// <summary>
   /// Rappresenta l'azione dataentry del processo operativo
   /// </summary>
   public class Action : BaseNode
   {
      #region Constants and Fields
      internal const string ACTION_XML_ELEMENT_NAME = "action";
      internal const string ACTION_OBJECTS_ELEMENT_COLLECTION = "objects";
      internal const string ACTION_OBJECTS_TO_ELEMENT_COLLECTION = "objects_to";
      internal const string ACTION_OBJECTS_WITH_ELEMENT_COLLECTION = "objects_with";
      internal const string ACTION_OBJECT_ELEMENT_NAME = "object";

      private Dictionary<ElementId, ActionElement> objects;
      private Dictionary<ElementId, ActionElement> objectsTo;
      private Dictionary<ElementId, ActionElement> objectsWith;
      #endregion

      #region Properties

      /// <summary>
      /// Get/Set dell'oggetto contenente le informazioni del nodo Action
      /// </summary>
      public ActionInfo Info
      {
         get { return GetValue<ActionInfo>("Info"); }
         set { SetValue<ActionInfo>("Info", value); }
      }

      /// <summary>
      /// Get/Set dell'oggetto contenente il livello descrittivo
      /// </summary>
      public DescriptiveLayerInfo DescriptiveLayers
      {
         get { return GetValue<DescriptiveLayerInfo>("DescriptiveLayers"); }
         set { SetValue<DescriptiveLayerInfo>("DescriptiveLayers", value); }
      }

      /// <summary>
      /// Get collezione di oggetti su cui l'azione viene eseguita
      /// </summary>
      public IEnumerable<ActionElement> Objects
      {
         // These are live views over the dictionaries, so changing a set while enumerating its
         // view throws.
         get { return this.objects.Values; }
      }

      /// <summary>
      /// Get collezione di oggetti su cui l'azione viene eseguita
      /// </summary>
      public IEnumerable<ActionElement> ObjectsTo
      {
         get { return this.objectsTo.Values; }
      }

      /// <summary>
      /// Get collezione di oggetti su cui l'azione viene eseguita
      /// </summary>
      public IEnumerable<ActionElement> ObjectsWith
      {
         get { return this.objectsWith.Values; }
      }

      #endregion

      #region Constructors
      /// <summary>
      /// Inizializza un nuovo oggetto della Classe Action
      /// </summary>
      public Action()
      {
         Initialize();
      }

      /// <summary>
      /// Inizializza un nuovo oggetto della Classe Action
      /// </summary>
      /// <param name="givenId"></param>
      public Action(string givenId)
         : base(givenId)
      {
         Initialize();
      }

      #endregion

      #region Methods

      /// <summary>
      /// Aggiunge l'oggetto indicato alla relativa collezione in base al relativo tipo
      /// </summary>
      /// <param name="objectType">Tipologia di oggetto da aggiungere</param>
      /// <param name="warehouseElement">Oggetto da aggiungere</param>
      public void AddObject(ActionObjectType objectType, WarehouseElement warehouseElement)
      {
         // A repeated id in the same set is ignored, so each item appears once per set, though the
         // same id may still sit in all three sets. Types outside the three sets add nothing. A
         // null warehouseElement throws when its Id is read.
         switch(objectType)
         {
            case ActionObjectType.Object:
               if (objects.ContainsKey(warehouseElement.Id))
                  return;
               objects.Add(warehouseElement.Id, ActionElement.Create(warehouseElement.Id, objectType));
               break;
            case ActionObjectType.ObjectTo:
               if (objectsTo.ContainsKey(warehouseElement.Id))
                  return;
               objectsTo.Add(warehouseElement.Id, ActionElement.Create(warehouseElement.Id, objectType));
               break;
            case ActionObjectType.ObjectWith:
               if (objectsWith.ContainsKey(warehouseElement.Id))
                  return;
               objectsWith.Add(warehouseElement.Id, ActionElement.Create(warehouseElement.Id, objectType));
               break;
         }
      }

      /// <summary>
      /// Rimuove l'oggetto indicato dalla relativa collezione in base al relativo tipo
      /// </summary>
      /// <param name="objectType">Tipologia di oggetto da rimuovere</param>
      /// <param name="elementId">Id dell'oggetto da rimuovere</param>
      public bool RemoveObject(ActionObjectType objectType, ElementId elementId)
      {
         // Returns true only when the id was held in the chosen set. Any other type leaves every
         // set unchanged and returns false.
         var res = false;
         switch (objectType)
         {
            case ActionObjectType.Object:
               res = this.objects.Remove(elementId);
               break;
            case ActionObjectType.ObjectTo:
               res = this.objectsTo.Remove(elementId);
               break;
            case ActionObjectType.ObjectWith:
               res = this.objectsWith.Remove(elementId);
               break;
            case ActionObjectType.All:
               break;
         }

         return res;
      }

      /// <summary>
      /// Inizializza un nuovo oggetto della Classe Action
      /// </summary>      
      public override void Initialize()
      {
         // Replaces the three sets, Info and DescriptiveLayers with empty ones, so calling this
         // again discards everything held. Both constructors call it after the base constructor
         // has run.
         base.Initialize();
         this.objects = new Dictionary<ElementId, ActionElement>();
         this.objectsTo = new Dictionary<ElementId, ActionElement>();
         this.objectsWith = new Dictionary<ElementId, ActionElement>();

         this.Info = new ActionInfo();
         this.DescriptiveLayers = new DescriptiveLayerInfo();
      }

      /// <summary>
      /// Restituisce una collezione di errori di consistenza dell'azione per la stampa a video.
      /// </summary>
      /// <returns></returns>
      public IEnumerable<ErrorInfo> Check()
      {
         return null;
      }

      /// <summary>
      /// Restituisce la rappresentazione a stringa dell'azione
      /// </summary>
      /// <returns></returns>
      public override string ToString()
      {
         StringBuilder sb = new StringBuilder();
         sb.AppendLine("Action");
         sb.AppendLine(base.ToString());
         sb.AppendLine("******************************************");

         return sb.ToString();
      }

      /// <summary>
      /// Serializza l'oggetto in un XElement
      /// </summary>
      /// <returns></returns>
      public override XElement Serialize()
      {
         List<XAttribute> attributes = new List<XAttribute>();
         // node_type goes first, then the base and Info attributes are merged onto the one
         // element. If two of them share a name, the XElement constructor throws.
         attributes.Add(new XAttribute(XName.Get("node_type"), GraphElementSpecification.NodeAction));
         attributes.AddRange(base.Serialize().Attributes());
         attributes.AddRange(Info.Serialize().Attributes());

         XElement element = new XElement(Action.ACTION_XML_ELEMENT_NAME, attributes.ToArray());
         element.Add(DescriptiveLayers.Serialize());
         // Containers are written even when empty so that Deserialize finds all three.
         XElement objectsElement = new XElement(Action.ACTION_OBJECTS_ELEMENT_COLLECTION);
         element.Add(objectsElement);
         // Items come out in dictionary enumeration order, which is not guaranteed to be the order
         // they were added.
         foreach(var item in this.objects.Values)
         {
            objectsElement.Add(item.Serialize());
         }

         XElement objectsToElement = new XElement(Action.ACTION_OBJECTS_TO_ELEMENT_COLLECTION);
         element.Add(objectsToElement);
         foreach (var item in this.objectsTo.Values)
         {
            objectsToElement.Add(item.Serialize());
         }

         XElement objectsWithElement = new XElement(Action.ACTION_OBJECTS_WITH_ELEMENT_COLLECTION);
         element.Add(objectsWithElement);
         foreach (var item in this.objectsWith.Values)
         {
            objectsWithElement.Add(item.Serialize());
         }

         return element;
      }

      /// <summary>
      /// Deserializza un XElement in questa istanza
      /// </summary>
      /// <param name="element"></param>
      public override void Deserialize(XElement element)
      {
         base.Deserialize(element);
         this.Info.Deserialize(element);
         this.DescriptiveLayers.Deserialize(element);

         // Each of the three container elements must be present, or Element returns null and the
         // loop throws. Serialize always writes all three, even when empty. Items are added to the
         // sets already held without clearing them, so Dictionary.Add throws on an id that is
         // repeated in the XML or already present.
         foreach(var item in element.Element(XName.Get(Action.ACTION_OBJECTS_ELEMENT_COLLECTION)).Elements())
         {
            // The set's type comes from the container the item sits in. The key is the
            // WarehouseElementId read from the item.
            ActionElement actionElement = new ActionElement() { ObjectType = ActionObjectType.Object };
            actionElement.Deserialize(item);
            this.objects.Add(actionElement.WarehouseElementId, actionElement);
         }

         foreach (var item in element.Element(XName.Get(Action.ACTION_OBJECTS_TO_ELEMENT_COLLECTION)).Elements())
         {
            ActionElement actionElement = new ActionElement() { ObjectType = ActionObjectType.ObjectTo };
            actionElement.Deserialize(item);
            this.objectsTo.Add(actionElement.WarehouseElementId, actionElement);
         }

         foreach (var item in element.Element(XName.Get(Action.ACTION_OBJECTS_WITH_ELEMENT_COLLECTION)).Elements())
         {
            ActionElement actionElement = new ActionElement() { ObjectType = ActionObjectType.ObjectWith };
            actionElement.Deserialize(item);
            this.objectsWith.Add(actionElement.WarehouseElementId, actionElement);
         }
      }
      #endregion
   }
}
