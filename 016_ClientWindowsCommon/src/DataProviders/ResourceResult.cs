/*
 * Carries a provider's answer: a status, the served or redirect address, a property bag such as
 * size and type, and content as bytes or a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Client.Windows.Common.DataProviders
{
    // Базовый класс реультата провайдера
    public class ResourceResult
    {
        public ResourceResultStatus Status { get; set; }
        public String Address { get; set; }
        public IDictionary<String, Object> Properties { get; set; }
        public Byte[] Data { get; set; }
        public Stream DataStream { get; set; }
        public String Owner { get; set; }
    }
}
