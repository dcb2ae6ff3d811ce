/*
 * Reads and writes single journal event records and maps a generic journal type and code onto a
 * typed event class. On the wire an event is one journal-type byte, one event-code byte, a
 * four-byte time from ProtocolHelper, a one-byte payload length and then that many payload bytes.
 * DataToEventParams walks these fields in order over a shared offset, then swaps the plain
 * EventInfo for the subclass chosen by GetSpecificEventInfo. EventsParamsToData writes the same
 * fields back in the same order. Each subclass stores its typed code both as EventType and as the
 * base EventCode byte, so either view reads the same value.
 */
using System;

namespace Syretec.Mercury.LpWan.Protocol
{
	public static class ProtocolEvents
	{
        /// <summary>
        /// Returns false at the first field that cannot be read; eventParams is already a new
        /// object by then, so the caller gets a partly built record rather than null. Example: a
        /// payload length byte of 3 makes a full record 1 + 1 + 4 + 1 + 3 = 10 bytes.
        /// </summary>
        public static bool DataToEventParams(byte[] data, ref int offset, bool firstHigh, out EventParams eventParams)
		{
			eventParams = new EventParams();
            
			// The journal type is read as a one-byte enum, and its value later picks the typed
			// subclass.
			if (!Types.ValueUtils.DataToEnum(data, ref offset, 1, out eventParams.EventInfo.JournalType))
				return false;
            
            if (!Types.ValueUtils.DataToByte(data, ref offset, out eventParams.EventInfo.EventCode))
				return false;
			
            if (!ProtocolHelper.DataToDateTime(data, ref offset, firstHigh, out eventParams.Time))
				return false;
            
            // The payload length is a single byte, so one event carries at most 255 payload bytes.
            byte dataSize;
            if (!Types.ValueUtils.DataToByte(data, ref offset, out dataSize))
                return false;
            
            if (!Types.ValueUtils.DataToArray(data, ref offset, ref eventParams.Data, 0, dataSize))
                return false;

            // Runs last because it needs both the journal type and the event code. It replaces the
            // EventInfo object, so for known journal types the caller sees a subclass such as
            // EventVoltageInfo.
            if (!GetSpecificEventInfo(eventParams.EventInfo, out eventParams.EventInfo))
                return false;

			return true;
		}

        /// <summary>
        /// Uses the same field order as DataToEventParams. The length byte comes from Data.Length,
        /// and the journal type and code come from the base EventInfo fields, so a typed subclass
        /// writes the code stored in those fields.
        /// </summary>
        public static void EventsParamsToData(EventParams ep, ref byte[] data, ref int offset, bool firstHigh)
        {
            Types.ValueUtils.ByteToData((byte)ep.EventInfo.JournalType, ref data, ref offset);
            Types.ValueUtils.ByteToData((byte)ep.EventInfo.EventCode, ref data, ref offset);
            ProtocolHelper.DateTimeToData(ep.Time, ref data, ref offset, firstHigh);
            Types.ValueUtils.ByteToData((byte)ep.Data.Length, ref data, ref offset);
            Types.ValueUtils.ArrayToData(ep.Data, 0, ref data, ref offset, ep.Data.Length);
        }

        /// <summary>
        /// Picks the subclass by journal type and casts the raw code to that journal's enum; a code
        /// with no named member still casts and keeps its number. Journal types not listed in the
        /// switch keep the input object unchanged, and the method returns true in every case.
        /// </summary>
        public static bool GetSpecificEventInfo(EventInfo eventInfo, out EventInfo specificEvent)
        {
            specificEvent = eventInfo;

            switch (eventInfo.JournalType)
            {
                case JournalType.Voltage:
                    specificEvent = new EventVoltageInfo((EventVoltageType)eventInfo.EventCode);
                    break;

                case JournalType.Current:
                    specificEvent = new EventCurrentInfo((EventCurrentType)eventInfo.EventCode);
                    break;

                case JournalType.PowerSupply:
                    specificEvent = new EventPowerSupplyInfo((EventPowerSupplyType)eventInfo.EventCode);
                    break;

                case JournalType.Configuration:
                    specificEvent = new EventConfigurationInfo((EventConfigurationType)eventInfo.EventCode);
                    break;

                case JournalType.External:
                    specificEvent = new EventExternalInfo((EventExternalType)eventInfo.EventCode);
                    break;

                case JournalType.Communication:
                    specificEvent = new EventCommunicationInfo((EventCommunicationType)eventInfo.EventCode);
                    break;

                case JournalType.Access:
                    specificEvent = new EventAccessInfo((EventAccessType)eventInfo.EventCode);
                    break;

                case JournalType.SelfTest:
                    specificEvent = new EventSelfTestInfo((EventSelfTestType)eventInfo.EventCode);
                    break;

                case JournalType.ReactivePower:
                    specificEvent = new EventReactivePowerInfo((EventReactivePowerType)eventInfo.EventCode);
                    break;

                case JournalType.SpecificMercury:
                    specificEvent = new EventSpecificMercuryInfo((EventSpecificMercuryType)eventInfo.EventCode);
                    break;
            }

            return true;
        }

	}
    
    public class EventsParams
	{
        public EventCause       EventCause;
        public DateTime         LastTransferTime;
        public EventParams[]    Events;
	}

    public class EventParams
    {
        /// <summary>
        /// Starts as a base EventInfo so that decoding can write the journal type and code into it
        /// before GetSpecificEventInfo swaps in a subclass.
        /// </summary>
        public EventInfo    EventInfo = new EventInfo();
        public DateTime     Time;
        /// <summary>
        /// Raw payload bytes, empty rather than null by default; when the event is written, its
        /// length becomes the one-byte size field.
        /// </summary>
        internal byte[]     Data = new byte[0];
    }

    public class EventInfo
    {
        public JournalType JournalType;
        public byte EventCode;
    }

    public class EventVoltageInfo : EventInfo
    {
        /// <summary>
        /// Sets the base fields from the enum value, so EventCode equals the byte form of
        /// EventType. The other event classes below follow the same pattern, each with its own
        /// journal type.
        /// </summary>
        public EventVoltageInfo(EventVoltageType eventType)
        {
            JournalType = JournalType.Voltage;
            EventCode = (byte)eventType;
            EventType = eventType;
        }

        /// <summary>
        /// With a private setter, only the constructor fixes the typed code, but the inherited
        /// public EventCode field can still be changed on its own.
        /// </summary>
        public EventVoltageType EventType
        {
            get;
            private set;
        }
    }

    public class EventCurrentInfo : EventInfo
    {
        public EventCurrentInfo(EventCurrentType eventType)
        {
            JournalType = JournalType.Current;
            EventCode = (byte)eventType;
            EventType = eventType;
        }

        public EventCurrentType EventType
        {
            get;
            private set;
        }
    }

    public class EventPowerSupplyInfo : EventInfo
    {
        public EventPowerSupplyInfo(EventPowerSupplyType eventType)
        {
            JournalType = JournalType.PowerSupply;
            EventCode = (byte)eventType;
            EventType = eventType;
        }

        public EventPowerSupplyType EventType
        {
            get;
            private set;
        }
    }

    public class EventConfigurationInfo : EventInfo
    {
        public EventConfigurationInfo(EventConfigurationType eventType)
        {
            JournalType = JournalType.Configuration;
            EventCode = (byte)eventType;
            EventType = eventType;
        }

        public EventConfigurationType EventType
        {
            get;
            private set;
        }
    }

    public class EventExternalInfo : EventInfo
    {
        public EventExternalInfo(EventExternalType eventType)
        {
            JournalType = JournalType.External;
            EventCode = (byte)eventType;
            EventType = eventType;
        }

        public EventExternalType EventType
        {
            get;
            private set;
        }
    }

    public class EventCommunicationInfo : EventInfo
    {
        public EventCommunicationInfo(EventCommunicationType eventType)
        {
            JournalType = JournalType.Communication;
            EventCode = (byte)eventType;
            EventType = eventType;
        }

        public EventCommunicationType EventType
        {
            get;
            private set;
        }
    }

    public class EventAccessInfo : EventInfo
    {
        public EventAccessInfo(EventAccessType eventType)
        {
            JournalType = JournalType.Access;
            EventCode = (byte)eventType;
            EventType = eventType;
        }

        public EventAccessType EventType
        {
            get;
            private set;
        }
    }

    public class EventSelfTestInfo : EventInfo
    {
        public EventSelfTestInfo(EventSelfTestType eventType)
        {
            JournalType = JournalType.SelfTest;
            EventCode = (byte)eventType;
            EventType = eventType;
        }

        public EventSelfTestType EventType
        {
            get;
            private set;
        }
    }

    public class EventReactivePowerInfo : EventInfo
    {
        public EventReactivePowerInfo(EventReactivePowerType eventType)
        {
            JournalType = JournalType.ReactivePower;
            EventCode = (byte)eventType;
            EventType = eventType;
        }

        public EventReactivePowerType EventType
        {
            get;
            private set;
        }
    }

    public class EventSpecificMercuryInfo : EventInfo
    {
        public EventSpecificMercuryInfo(EventSpecificMercuryType eventType)
        {
            JournalType = JournalType.SpecificMercury;
            EventCode = (byte)eventType;
            EventType = eventType;
        }

        public EventSpecificMercuryType EventType
        {
            get;
            private set;
        }
    }
}
