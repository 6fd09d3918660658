// Stand-ins for types of other Lantedor libraries (Lantedor.Geometry, Lantedor.Synergis.Common) that this
// library uses and no package registry serves: only the members that this library's code calls.
namespace Lantedor.Geometry
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A position on the earth, in degrees.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class Coordinate
    {
        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }
    }
}

namespace Lantedor.Synergis.Common.XmlBusinessObjects.Correlation.Ingestion
{
    /// <summary>
    /// A column type: the value names a file whose content is ingested as base64.
    /// </summary>
    public sealed class FileBase64BinaryString
    {
    }

    /// <summary>
    /// A column type: the value is an entity's Guid.
    /// </summary>
    public sealed class EntityField
    {
    }
}
