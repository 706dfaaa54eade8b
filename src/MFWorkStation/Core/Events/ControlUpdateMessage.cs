/*
 * Defines a control update payload (code, slave id, endpoint) and the Prism pub/sub event that
 * carries it.
 */
using Prism.Events;

namespace MFWorkStation.Core.Events
{
	public class ControlUpdateMessage
    {
		public ControlUpdateMessage() { }

		public int Code { get; set; }
		public string slaveid { get; set; }
		/// <summary>
		/// Typed as object, so receivers must cast it.
		/// </summary>
		public object Endpoint { get; set; }
	}

	public class ControlUpdateMessageEvent : PubSubEvent<ControlUpdateMessage>
	{
		public ControlUpdateMessageEvent() { }
	}
}
