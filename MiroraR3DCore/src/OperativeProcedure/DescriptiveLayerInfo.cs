/*
 * Keeps descriptive layers in a dictionary keyed by each layer's InternalId. Layers can be looked
 * up or removed by type, by type and value, or by id. The grouping by type is recomputed from the
 * dictionary on every access, so it reflects the current contents. The collection maps to and from
 * a "descriptive_layers" XML element whose children are the layers' own serialized forms.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Linq;
using Mirora.R3D.Common;

namespace Mirora.R3D.Core.OperativeProcedure
{
    public class DescriptiveLayerInfo : IStructure
    {
        internal const string DESCRIPTIVE_LAYER_XML_ELEMENT_COLLECTION = "descriptive_layers";

        private Dictionary<int, DescriptiveLayerValue> descriptiveLayers = new Dictionary<int, DescriptiveLayerValue>();
        /// <summary>
        /// Rebuilt on each read, so using it repeatedly in a loop regroups the whole collection
        /// each time.
        /// </summary>
        private ILookup<DescriptiveLayerType, DescriptiveLayerValue> LayersByType { get { return descriptiveLayers.Values.ToLookup(dl => dl.Type); } }

        public IEnumerable<DescriptiveLayerType> DescriptiveLayersKeys { get { return LayersByType.Select(i => i.Key).ToList(); } }
        /// <summary>
        /// A type with no layers gives an empty sequence, not an exception.
        /// </summary>
        public IEnumerable<DescriptiveLayerValue> this[DescriptiveLayerType index] { get { return LayersByType[index]; } }

        public DescriptiveLayerInfo()
        {
        }

        public int Add(DescriptiveLayerType type, ItemReferenceType resourceType, string value)
        {
            DescriptiveLayerValue descriptiveLayer = new DescriptiveLayerValue(type, resourceType, value);
            // Dictionary.Add throws if a layer with the same InternalId is already stored.
            this.descriptiveLayers.Add(descriptiveLayer.InternalId, descriptiveLayer);
            return descriptiveLayer.InternalId;
        }

        public bool Remove(DescriptiveLayerType type)
        {
            // The ids are copied to a list first, because removing entries while enumerating the
            // dictionary's values would throw. Gives true when at least one layer of that type was
            // removed.
            List<int> idsToRemove = this.descriptiveLayers.Values.Where(layer => layer.Type == type).Select(layer => layer.InternalId).ToList();
            foreach (int id in idsToRemove)
                this.descriptiveLayers.Remove(id);
            return (idsToRemove.Count > 0);
        }

        public bool Remove(DescriptiveLayerType type, string referenceId)
        {
            // Only the first layer of that type whose Value matches is removed. Any further
            // matches stay.
            DescriptiveLayerValue descriptiveLayer = (LayersByType[type]).FirstOrDefault(i => i.Value == referenceId);

            return (descriptiveLayer != null ? descriptiveLayers.Remove(descriptiveLayer.InternalId) : false);
        }

        public bool Remove(int id)
        {
            return this.descriptiveLayers.Remove(id);
        }

        public bool Update(int id, string propertyName, object value)
        {
            DescriptiveLayerValue layer;
            
            if(descriptiveLayers.TryGetValue(id, out layer))
                return layer.SetValue(propertyName, value);

            return false;
        }

        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();
            foreach (DescriptiveLayerValue item in this.descriptiveLayers.Values)
            {
                strBuilder.AppendFormat("\t[{0}]:   {1}\r\n", item.Type.ToString(), item.Value.ToString());
            }
            return strBuilder.ToString();
        }

        public XElement Serialize()
        {
            XElement element = new XElement(DESCRIPTIVE_LAYER_XML_ELEMENT_COLLECTION);
            
            foreach (DescriptiveLayerValue item in descriptiveLayers.Values)
            {
                element.Add(item.Serialize());
            }
            return element;
        }

        public void Deserialize(XElement element)
        {
            // Like Warehouse.Deserialize, this expects the parent of the "descriptive_layers"
            // element and adds to the layers already stored. A loaded InternalId that is already
            // present makes Dictionary.Add throw.
            foreach (XElement item in element.Element(XName.Get(DESCRIPTIVE_LAYER_XML_ELEMENT_COLLECTION)).Elements())
            {
                DescriptiveLayerValue descriptiveLayer = new DescriptiveLayerValue();
                descriptiveLayer.Deserialize(item);
                descriptiveLayers.Add(descriptiveLayer.InternalId, descriptiveLayer);
            }
        }
    }
}
