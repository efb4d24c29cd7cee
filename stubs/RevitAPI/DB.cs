// Stand-in for Revit's API, namespace Autodesk.Revit.DB: only the types and members that PluginRevit calls.
// A plain model that holds documents, elements, types, compound structures, parameters and transactions for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public ElementId(int id) { IntegerValue = id; }

        public int IntegerValue { get; }
    }

    public class Document
    {
        SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
        SortedDictionary<int, Element> started;
        int nextId = 1, startedNextId;

        public Element GetElement(ElementId id)
        {
            return id != null && elements.TryGetValue(id.IntegerValue, out var element) ? element : null;
        }

        internal IEnumerable<Element> Elements => elements.Values;

        internal Element Add(Element element)
        {
            element.Id = new ElementId(nextId++);
            element.Document = this;
            elements[element.Id.IntegerValue] = element;
            return element;
        }

        internal void Start()
        {
            started = new SortedDictionary<int, Element>(elements.ToDictionary(e => e.Key, e => e.Value.Copy()));
            startedNextId = nextId;
        }

        internal void RollBack()
        {
            elements = started;
            nextId = startedNextId;
        }
    }

    public class Transaction
    {
        readonly Document document;

        public Transaction(Document document, string name = null) { this.document = document; }

        public void Start(string name = null) { document.Start(); }

        /// <summary>
        /// In this stub Commit does nothing, because every change goes straight into the document
        /// and nothing checks that a transaction was started. Revit keeps changes pending until
        /// commit and refuses changes made outside a transaction.
        /// </summary>
        public void Commit() { }

        public void RollBack() { document.RollBack(); }
    }

    public class Parameter
    {
        object value;

        public Parameter(string name) { Name = name; }

        public string Name { get; }
        public bool HasValue => value != null;

        public bool Set(int value) { this.value = value; return true; }
        public bool Set(string value) { this.value = value; return true; }
        public int AsInteger() => value is int i ? i : 0;
        public string AsString() => value?.ToString();

        internal Parameter Copy() => (Parameter)MemberwiseClone();
    }

    // Every parameter asked for by name exists, as a project parameter bound to all categories would.
    public class ParameterMap : IEnumerable<Parameter>
    {
        internal Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();

        public Parameter this[string name]
        {
            get
            {
                if (!parameters.TryGetValue(name, out var parameter))
                    parameters[name] = parameter = new Parameter(name);
                return parameter;
            }
        }

        public IEnumerator<Parameter> GetEnumerator() => parameters.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum BuiltInParameter { ALL_MODEL_DESCRIPTION, ALL_MODEL_URL, ALL_MODEL_MANUFACTURER, ALL_MODEL_MODEL, FIRE_RATING }

    public enum BuiltInCategory { INVALID = -1, OST_Materials = -2000700 }

    public class Element
    {
        public ElementId Id { get; internal set; }
        public Document Document { get; internal set; }
        public string Name { get; set; }
        public ParameterMap ParametersMap { get; private set; } = new ParameterMap();

        public Parameter get_Parameter(BuiltInParameter parameter) => ParametersMap[parameter.ToString()];

        internal virtual BuiltInCategory Category => BuiltInCategory.INVALID;

        internal virtual Element Copy()
        {
            var copy = (Element)MemberwiseClone();
            copy.ParametersMap = new ParameterMap { parameters = ParametersMap.parameters.ToDictionary(p => p.Key, p => p.Value.Copy()) };
            return copy;
        }
    }

    public class ElementType : Element { }

    public class HostObjAttributes : ElementType
    {
        CompoundStructure structure = new CompoundStructure();

        /// <summary>
        /// Reports true for every type in this stub, whereas Revit answers per type.
        /// </summary>
        public bool CanBeCopied => true;

        public CompoundStructure GetCompoundStructure() => structure.Copy();

        public void SetCompoundStructure(CompoundStructure structure) { this.structure = structure.Copy(); }

        internal override Element Copy()
        {
            var copy = (HostObjAttributes)base.Copy();
            copy.structure = structure.Copy();
            return copy;
        }
    }

    public enum WallFunction { Interior, Exterior }

    public class WallType : HostObjAttributes
    {
        public WallFunction Function { get; set; }
    }

    public class FloorType : HostObjAttributes { }

    public class CeilingType : HostObjAttributes { }

    public class RoofType : HostObjAttributes { }

    // An instance placed in the model; its type is kept by id, and a null type is refused, as Revit refuses it.
    public class HostObject : Element
    {
        internal ElementId typeId;

        public ElementId GetTypeId() => typeId;
    }

    public class Wall : HostObject
    {
        public WallType WallType { get => Document.GetElement(typeId) as WallType; set => typeId = (value ?? throw new ArgumentNullException(nameof(value))).Id; }
    }

    public class CeilingAndFloor : HostObject { }

    public class Floor : CeilingAndFloor
    {
        public FloorType FloorType { get => Document.GetElement(typeId) as FloorType; set => typeId = (value ?? throw new ArgumentNullException(nameof(value))).Id; }
    }

    public class Ceiling : CeilingAndFloor { }

    public class RoofBase : HostObject
    {
        public RoofType RoofType { get => Document.GetElement(typeId) as RoofType; set => typeId = (value ?? throw new ArgumentNullException(nameof(value))).Id; }
    }

    public class Material : Element
    {
        internal override BuiltInCategory Category => BuiltInCategory.OST_Materials;

        public static ElementId Create(Document document, string name)
        {
            if (new FilteredElementCollector(document).OfClass(typeof(Material)).Any(m => m.Name == name))
                throw new Exceptions.ArgumentException("The name " + name + " is already in use.");
            return document.Add(new Material { Name = name }).Id;
        }
    }

    public enum MaterialFunctionAssignment { None, Structure, Substrate, Insulation, Finish1, Finish2, Membrane, StructuralDeck }

    public enum ShellLayerType { Exterior, Interior }

    public enum EndCapCondition { Exterior, Interior, NoEndCap }

    public enum OpeningWrappingCondition { None, Exterior, Interior, ExteriorAndInterior }

    public enum CompoundStructureError { InvalidLayer }

    public class CompoundStructureLayer
    {
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width;
            Function = function;
            MaterialId = materialId;
        }

        public double Width { get; set; }
        public MaterialFunctionAssignment Function { get; set; }
        public ElementId MaterialId { get; set; }
    }

    public class CompoundStructure
    {
        List<CompoundStructureLayer> layers = new List<CompoundStructureLayer>();
        Dictionary<ShellLayerType, int> shellLayers = new Dictionary<ShellLayerType, int> { { ShellLayerType.Exterior, 0 }, { ShellLayerType.Interior, 0 } };
        HashSet<int> wrapping = new HashSet<int>();

        public int StructuralMaterialIndex { get; set; } = -1;
        public int VariableLayerIndex { get; set; } = -1;
        public EndCapCondition EndCap { get; set; } = EndCapCondition.NoEndCap;
        public OpeningWrappingCondition OpeningWrapping { get; set; }

        public IList<CompoundStructureLayer> GetLayers() => layers.ToList();

        public void SetLayers(IList<CompoundStructureLayer> layers) { this.layers = layers.ToList(); }

        public int GetNumberOfShellLayers(ShellLayerType shellLayerType) => shellLayers[shellLayerType];

        public void SetNumberOfShellLayers(ShellLayerType shellLayerType, int numLayers) { shellLayers[shellLayerType] = numLayers; }

        public void SetParticipatesInWrapping(int layerIndex, bool participates)
        {
            if (participates) wrapping.Add(layerIndex); else wrapping.Remove(layerIndex);
        }

        /// <summary>
        /// In this stub every structure is valid and both maps come back empty. Revit checks the
        /// layers and shell settings and fills errMap with the layers in error, so callers' error
        /// logging never runs here.
        /// </summary>
        public bool IsValid(Document document, out IDictionary<int, CompoundStructureError> errMap, out IDictionary<int, int> twoLayerErrorsMap)
        {
            errMap = new Dictionary<int, CompoundStructureError>();
            twoLayerErrorsMap = new Dictionary<int, int>();
            return true;
        }

        internal CompoundStructure Copy()
        {
            var copy = (CompoundStructure)MemberwiseClone();
            copy.layers = layers.ToList();
            copy.shellLayers = new Dictionary<ShellLayerType, int>(shellLayers);
            copy.wrapping = new HashSet<int>(wrapping);
            return copy;
        }
    }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        readonly BuiltInCategory category;

        public ElementCategoryFilter(BuiltInCategory category) { this.category = category; }

        internal override bool Passes(Element element) => element.Category == category;
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        List<Element> elements;

        public FilteredElementCollector(Document document) { elements = document.Elements.ToList(); }

        public FilteredElementCollector OfClass(Type type)
        {
            elements = elements.Where(type.IsInstanceOfType).ToList();
            return this;
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            elements = elements.Where(filter.Passes).ToList();
            return this;
        }

        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Transform { }

    public class CopyPasteOptions { }

    public static class ElementTransformUtils
    {
        // Copies between documents; the copies get new ids in the destination.
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            return elementsToCopy.Select(id => destinationDocument.Add(sourceDocument.GetElement(id).Copy()).Id).ToList();
        }
    }

    public class ElementSet : IEnumerable<Element>
    {
        readonly List<Element> elements = new List<Element>();

        public bool IsEmpty => elements.Count == 0;

        public bool Insert(Element element)
        {
            elements.Add(element);
            return true;
        }

        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CategorySet { }
}
