/*
 * Defines a general internal message with a code, an id and untyped content, plus its Prism event.
 */
using Prism.Events;

namespace MFWorkStation.Core.Events
{
    public class InnerMessage
    {
		public InnerMessage() { }
        public int Code { get; set; }
        public string Uid { get; set; }
        /// <summary>
        /// Receivers must cast it.
        /// </summary>
        public object Content { get; set; }
    }

    public class InnerMessageEvent : PubSubEvent<InnerMessage>
    {
        public InnerMessageEvent() { }
    }
}
