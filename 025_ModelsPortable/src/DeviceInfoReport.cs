using Newtonsoft.Json;
using System;

namespace Models.Portable
{
    /// <summary>
    /// Сведения об уствройстве для создания отчета
    /// </summary>
    public class DeviceInfoReport
    {
        /// <summary>
        /// Название операционной системы, установленной на устройстве
        /// </summary>
        [JsonProperty("os")]
        public String OS { get; set; }

        /// <summary>
        /// Версия операционной системы
        /// </summary>
        [JsonProperty("osVersion")]
        public String OSVersion { get; set; }

        /// <summary>
        /// Модель устройства/производитель
        /// </summary>
        [JsonProperty("deviceModel")]
        public String DeviceModel { get; set; }

        /// <summary>
        /// Тип устройства
        /// </summary>
        [JsonProperty("deviceType")]
        public String DeviceType { get; set; }

        /// <summary>
        /// Архитектура процессора
        /// </summary>
        [JsonProperty("processorType")]
        public String ProcessorType { get; set; }

    }
}
