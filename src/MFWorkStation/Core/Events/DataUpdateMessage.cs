/*
 * Defines a data update payload and the Prism pub/sub event that publishes it to any subscribers
 * of DataUpdateMessageEvent.
 */
using MFWorkStation.Core.Modbus;
using Prism.Events;

namespace MFWorkStation.Core.Events
{
    public class DataUpdateMessage
    {
        public DataUpdateMessage() { }

        public string Slaveid { get; set; }

        //处理数据
        public string Value { get; set; }
        /// <summary>
        /// Code and Status are plain integers with no range checks.
        /// </summary>
        public int Code { get; set; }

        public int Status { get; set; }

    }

    public class DataUpdateMessageEvent : PubSubEvent<DataUpdateMessage>
    {
        public DataUpdateMessageEvent() { }

    }
}
