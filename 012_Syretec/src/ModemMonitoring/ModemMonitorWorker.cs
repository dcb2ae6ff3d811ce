/*
 * Checks each enabled modem by pinging its IP and, when pings keep failing, sends it two SMS
 * commands through the configured COM port. Per-modem state is loaded or created through the
 * repository, updated by the ping and SMS steps, saved, and then reported to the notification
 * service. Settings decide the wait before a modem is checked again, the pause between pings and
 * SMS, and the number of failed attempts before the modem is disabled.
 */
using Syretec.PaD.Domain;
using Syretec.PaD.Logging;
using Syretec.PaD.Repository;
using Syretec.PaD.Services;
using System;
using System.Linq;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using TaskRunners;

namespace ModemMonitoring
{
	class ModemMonitorWorker : IBackgroundTask
	{
		readonly IModemsRepository db;
		readonly ISmsService Sms;
		readonly ILogger Logger;
		readonly IModemsStatusesNotificationService ModemsStatusesNotificationService;

		public ModemMonitorWorker(IModemsRepository repo, ISmsService sms, IModemsStatusesNotificationService events, ILogger logger)
		{
			db = repo ?? throw new ArgumentNullException(nameof(repo));
			Sms = sms ?? throw new ArgumentNullException(nameof(sms));
			ModemsStatusesNotificationService = events ?? throw new ArgumentNullException(nameof(events));
			Logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		public async Task ExecuteAsync(CancellationToken stoppingToken)
		{
			string Tag = GetType().Name ?? "";

			var ports = SerialPort.GetPortNames().ToHashSet();
			var settings = db.FindModemsSettings();

			// A missing COM port ends the whole run before any modem is checked, because SMS could
			// not be sent.
			if (!ports.Contains(settings.ComPort))
			{
				Logger.Error($"{Tag} Port {settings.ComPort} not found");
				return;
			}

			foreach (var item in db.SelectModems().Where(m => m.Enabled))
			{
				Logger.Debug($"{Tag} Processing {item.Id} ({item.Comment})");

				try
				{
					var state = db.FindModemStatus(item.Id);

					if (state == null)
					{
						state = new ModemStatus(item);
						db.InsertModemStatus(state);
					}

					// A modem whose last ping succeeded with no failures is skipped until the
					// period passes; for example, PeriodicityMins 30 gives 1800 seconds.
					if (state.DateLastSuccessPingUtc.HasValue && state.FailedPings == 0 && state.FailedAttempts == 0)
					{
						var sinceSuccess = DateTime.UtcNow - state.DateLastSuccessPingUtc.Value;

						if (sinceSuccess.TotalSeconds < settings.PeriodicityMins * 60)
						{
							Logger.Debug($"{Tag} Ping {item.Id} - Last success ping is recent");
							continue;
						}
					}

					// Once an attempt has completed, the next one waits DelayBetweenAttemptsMins.
					if (state.DateLastAttemptCompletedUtc.HasValue)
					{
						var sinceAttempt = DateTime.UtcNow - state.DateLastAttemptCompletedUtc.Value;

						if (sinceAttempt.TotalSeconds < settings.DelayBetweenAttemptsMins * 60)
						{
							Logger.Debug($"{Tag} Ping {item.Id} - Wait for next attempt");
							continue;
						}
					}

					// The loop ends on a successful reply, when IsMaxFailedPingsReached becomes
					// true, or on cancellation.
					while (!state.IsMaxFailedPingsReached)
					{
						Logger.Debug($"{Tag} Ping {item.Id} - Do ping proc {item.Ip}");

						var ping = new Ping();
						byte[] buffer = new byte[] { 0x32 };
						// The timeout is 5000 ms and the payload is one byte.
						var reply = await ping.SendPingAsync(item.Ip, 5000, buffer);

						Logger.Debug($"{Tag} Ping {item.Id} {item.Ip} - PingReply = {reply.Status}");

						if (reply.Status == IPStatus.Success)
						{
							state.SetPingSuccess();
							break;
						}

						state.SetPingFailed();
						// A cancelled delay throws, and the catch below logs it; the check after
						// the catch then stops the run.
						await Task.Delay(settings.DelayBetweenPingsSecs * 1000, stoppingToken);

						if (stoppingToken.IsCancellationRequested)
						{
							break;
						}
					}

					db.UpdateModemStatus(state);
					ModemsStatusesNotificationService.Changed(state);

					// Once failed attempts reach the threshold, the modem is disabled and saved,
					// and the SMS step is skipped.
					if (settings.AttemptsBeforeDisable <= state.FailedAttempts)
					{
						item.Disable();
						db.UpdateModem(item);
						ModemsStatusesNotificationService.Changed(state);
						Logger.Info($"{Tag} Ping{item.Id} saved");
						continue;
					}

					// Command1 and Command2 are sent in that order, with DelayBetweenSmsSecs
					// between them.
					if (state.IsMaxFailedPingsReached)
					{
						Logger.Debug($"{Tag} Ping {item.Id} - IsMaxFailedPingsReached, {item.MSISDN}");

						Logger.Debug($"{Tag} Ping {item.Id} - Send SMS {item.Profile.Command1}");
						await Sms.SendTextAsync(settings.ComPort, item.MSISDN, item.Profile.Command1);
						state.SetSms1Sent();
						await Task.Delay(settings.DelayBetweenSmsSecs * 1000, stoppingToken);

						if (stoppingToken.IsCancellationRequested)
						{
							break;
						}

						Logger.Debug($"{Tag} Ping {item.Id} - Send SMS {item.Profile.Command2}");
						await Sms.SendTextAsync(settings.ComPort, item.MSISDN, item.Profile.Command2);
						state.SetSms2Sent();

						db.UpdateModemStatus(state);
						ModemsStatusesNotificationService.Changed(state);
						Logger.Debug($"{Tag} Ping {item.Id} - SMS sent to {item.MSISDN}");
						Logger.Debug($"{Tag} Ping {item.Id} - Need ping");
					}
				}
				catch (Exception ex)
				{
					Logger.Error($"{Tag} Error modem {item.Id}, {ex.Message}");
				}

				// Cancellation is checked after each modem, so a started modem is finished first.
				if (stoppingToken.IsCancellationRequested)
				{
					break;
				}
			}
		}
	}
}
