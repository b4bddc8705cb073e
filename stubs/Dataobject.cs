// Stand-in for the data object definitions of the torneTec EIF framework, which can't be had.
using System.Xml;
using TorneTec.Hbc.Data;

namespace torneTec.EIF.Dataobject.Definitions
{
    /// <summary>
    /// A data handler that stores under an object.
    /// </summary>
    public interface iDatahandler
    {
        /// <summary>
        /// Takes the generator, the relation and the object to store under from the handle.
        /// </summary>
        void ObjectBaseSet(Container handle, Container flags);
    }
}

namespace torneTec.EIF.Dataobject.Definitions.Segment
{
    /// <summary>
    /// Flags of a segment.
    /// </summary>
    public enum Flags : uint
    {
    }

    /// <summary>
    /// Stores segments.
    /// </summary>
    public interface ISegment
    {
        /// <summary>
        /// Stores the segment that the node describes.
        /// </summary>
        void Add(XmlNode node, Container flags);
    }
}

namespace torneTec.EIF.Dataobject.Definitions.Symbol
{
    /// <summary>
    /// Stores symbols.
    /// </summary>
    public interface ISymbol
    {
        /// <summary>
        /// Stores the symbol that the node describes.
        /// </summary>
        void Add(XmlNode node, Container flags);
    }
}
