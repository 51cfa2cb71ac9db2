using ProtoBuf;
using System;

namespace Lorvarix.MemoryToolLib
{
    /// <summary>
    /// <para>
    /// Simple locally-defined struct type that holds raw period data collected by a MemoryTool.  It would be nice to
    /// use the System.Numerics.Complex type here, but this way our data format is already defined and can be
    /// converted into that or Pair and Triple types easily.
    /// </para>
    /// <para>
    /// ProtoBuf data contracts are defined here.  Values in this class must remain stable for data compatibility
    /// purposes.  In protocol buffer parlance that means "don't change tag values".  It also means never remove
    /// members of a class once a protocol buffer takes a dependency on them.  In this case you should implement
    /// ShouldSerialize methods to ignore the field being removed.  However to make it more convenient to deal
    /// with references to the removed field value short term, you may want to not delete the field itself from
    /// the class.
    /// </para>
    /// <para>
    /// See http://code.google.com/p/protobuf-net/wiki/Help and the entries below Members to see how to attribute
    /// the data contracts.
    /// </para>
    /// </summary>
    [ProtoBuf.ProtoContract]
    [Serializable]
    public struct RawDataSample
    {
        /// <summary>
        /// Tag 1 is part of the stored format; changing it breaks reading previously written
        /// samples.
        /// </summary>
        [ProtoMember(1)]
        public double PCounts;
        /// <summary>
        /// Tag 2 likewise must stay fixed; a new member needs an unused tag, never 1 or 2.
        /// </summary>
        [ProtoMember(2)]
        public double TCounts;
    }
}
