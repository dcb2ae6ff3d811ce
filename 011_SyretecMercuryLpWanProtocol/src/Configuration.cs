/*
 * Plain configuration records. The base class holds a meter number, a ConfigType tag and an
 * internal byte buffer, and each derived class adds the fields of one kind of setting. Every
 * derived constructor writes its own ConfigType member into the inherited tag, so a new instance
 * arrives tagged without the caller setting it. Code that holds only a ConfigParams reference can
 * read that tag before casting. The classes only carry values; nothing here encodes or checks
 * them.
 */
using System;

namespace Syretec.Mercury.LpWan.Protocol
{
	/// <summary>
	/// Base of all configuration records. It has no constructor of its own, so a bare instance
	/// keeps ConfigType at the enum's default (zero) value until a derived constructor or the
	/// caller sets it.
	/// </summary>
	public class ConfigParams
	{
		public byte               MeterNumber;
		/// <summary>
		/// Public and writable, so a caller can overwrite the tag that a derived constructor set;
		/// nothing here keeps it matching the runtime type.
		/// </summary>
		public ConfigType         ConfigType;

		/// <summary>
		/// Internal raw bytes, which start as an empty array rather than null.
		/// </summary>
		internal byte[] Data = new byte[0];
	}

	public class ConfigDataChannels : ConfigParams
	{
		public DataChannelParams  MainChannel;
		/// <summary>
		/// Has no initializer, so it is null until assigned; the same holds for the other channel,
		/// archive and value-type arrays in these classes.
		/// </summary>
		public DataChannelParams[]    ReserveChannels;

		public ConfigDataChannels()
		{
			ConfigType = ConfigType.DataChannels;
		}
	}

	public class ConfigMeterParams : ConfigParams
	{
		public MeterType      MeterType;
		public MeterProtocol  MeterProtocol;

		public uint           MeterAddress;
		/// <summary>
		/// String fields in these classes start as empty strings, so they are not null on a freshly
		/// built instance.
		/// </summary>
		public string         Password = string.Empty;

		public string         PortName = string.Empty;
		public uint           PortBaud;
		public PortParity     PortParity;
		public byte           PortDataBits;
		public PortStopBits   PortStopBits;

		public ConfigMeterParams()
		{
			ConfigType = ConfigType.MeterParams;
		}
	}

	public class ConfigTimezone : ConfigParams
	{
		public short          Timezone;

		public ConfigTimezone()
		{
			ConfigType = ConfigType.Timezone;
		}
	}

	public class ConfigSummerTime : ConfigParams
	{
		public byte           Shift;
		public DstParams      DstOn;
		public DstParams      DstOff;
		
		public ConfigSummerTime()
		{
			ConfigType = ConfigType.SummerTime;
		}
	}

	public class ConfigTariffSchedule : ConfigParams
	{
		public byte           TariffCount;
		public DateTime       WriteTime;
		/// <summary>
		/// Sixteen bits wide, like the CRC-16 that ProtocolSchedule.GetScheduleCrc computes over a
		/// schedule's encoded bytes.
		/// </summary>
		public ushort         ScheduleCrc;
		
		public ConfigTariffSchedule()
		{
			ConfigType = ConfigType.TariffSchedule;
		}
	}

	public class ConfigPushSchedule : ConfigParams
	{
		public DateTime       WriteTime;
		public ushort         ScheduleCrc;

		public ConfigPushSchedule()
		{
			ConfigType = ConfigType.PushSchedule;
		}
	}

	public class ConfigArchiveParams : ConfigParams
	{
		public Period         PushPeriod;
		public ArchiveParams[]    Archives;
		
		public ConfigArchiveParams()
		{
			ConfigType = ConfigType.ArchiveParams;
		}
	}

	public class ConfigInstantParams : ConfigParams
	{
		public Period         PushPeriod;
		public ValueType[]    ValueTypes;
		
		public ConfigInstantParams()
		{
			ConfigType = ConfigType.InstantParams;
		}
	}

	public class ConfigEventsParams : ConfigParams
	{
		public Period         PushPeriod;
		public Period         RealTimePeriod;
		public Period         RealTimePushPeriod;
		/// <summary>
		/// Both event lists start as empty arrays, unlike the array fields of the other classes
		/// here, which start as null.
		/// </summary>
		public EventInfo[]        Events = new EventInfo[0];
		public EventInfo[]        RealtimeEvents = new EventInfo[0];
		
		public ConfigEventsParams()
		{
			ConfigType = ConfigType.EventsParams;
		}
	}

	public class ConfigPasswords : ConfigParams
	{
		public string         WritePassword = string.Empty;
		public string         EncryptPassword = string.Empty;

		public ConfigPasswords()
		{
			ConfigType = ConfigType.Passwords;
		}
	}

	public class ConfigStringParam : ConfigParams
	{
		public string         Name = string.Empty;
		public string         Value = string.Empty;
		
		public ConfigStringParam()
		{
			ConfigType = ConfigType.StringParam;
		}
	}
	
	public class ConfigNtpParams : ConfigParams
	{
		public string         NtpServer = string.Empty;
		public ushort             NtpPort;
		public ushort         Period;
		
		public ConfigNtpParams()
		{
			ConfigType = ConfigType.NtpParams;
		}
	}
	
	public class ConfigDayTraffic : ConfigParams
	{
		public uint       DayTraffic;
		
		public ConfigDayTraffic()
		{
			ConfigType = ConfigType.DayTraffic;
		}
	}

    public class ConfigCommunicateSerial : ConfigParams
    {
        public string SerialNumber = string.Empty;

        public ConfigCommunicateSerial()
        {
            ConfigType = ConfigType.CommunicateSerial;
        }
    }
    public class ConfigCommunicateOsVersion : ConfigParams
    {
        public string OsVersion = string.Empty;
        
        public ConfigCommunicateOsVersion()
        {
            ConfigType = ConfigType.CommunicateOsVersion;
        }
    }    
    public class ConfigCommunicateSoftVersion : ConfigParams
    {
        public string SoftVersion = string.Empty;
        
        public ConfigCommunicateSoftVersion()
        {
            ConfigType = ConfigType.CommunicateSoftVersion;
        }
    }    
    public class ConfigCommunicateHardVersion : ConfigParams
    {
        public string HardVersion = string.Empty;
        
        public ConfigCommunicateHardVersion()
        {
            ConfigType = ConfigType.CommunicateHardVersion;
        }
    }    
    
    /// <summary>
    /// Holds arrays for both main and reserve channels, whereas ConfigDataChannels holds a single
    /// main channel and an array of reserve channels.
    /// </summary>
    public class ConfigDataChannels2 : ConfigParams
    {
        public DataChannelParams2[]  MainChannels;
        public DataChannelParams2[]  ReserveChannels;

        public ConfigDataChannels2()
        {
            ConfigType = ConfigType.DataChannels2;
        }
    }
	
    public class ConfigGsmChannels : ConfigParams
    {
        public GsmChannel[]  Channels;

        public ConfigGsmChannels()
        {
            ConfigType = ConfigType.GsmChannels;
        }
    }
	
    public class ConfigDirectChannels : ConfigParams
    {
        public DirectChannel[]  Channels;

        public ConfigDirectChannels()
        {
            ConfigType = ConfigType.DirectChannels;
        }
    }
}
