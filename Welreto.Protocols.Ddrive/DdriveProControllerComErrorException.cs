/*
 * Exception type with no message, fields or HResult of its own, carrying only base Exception
 * state.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Welreto.Protocols.Ddrive
{
    [Serializable]
    [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable")]
    public class DdriveProControllerComErrorException : Exception, ISerializable
    {
        public DdriveProControllerComErrorException()
        {

        }
    }
}
