/*
 * Exposes modems, modem profiles and shared modem settings over OData, with writes limited to the
 * "GrantedUsersOnly" policy. Reads go through the injected repository, and each modem is paired
 * with its stored status, or with a new ModemStatus built from the modem when none is stored.
 * Create, update and batch-delete calls first run the view model's Validate and throw
 * ModelStateException on failure. Deletes remove a modem's stored status before the modem itself.
 */
namespace Syretec.PaD.WebApp.Controllers {
    using System.IO.Ports;
    using System.Linq;
    using Microsoft.AspNet.OData;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.SignalR;
    using global::Syretec.PaD.Domain;
    using global::Syretec.PaD.Repository;
    using global::Syretec.PaD.WebApp.Dto;
    using global::Syretec.PaD.WebApp.ViewModels;
    using ModelValidation;
    using Bootstrap2;

    public class ModemsController : ODataController {
        private readonly IModemsRepository _modemsRepository;

        public ModemsController(IModemsRepository modemsRepository) {
            _modemsRepository = modemsRepository;
        }

        /// <summary>
        /// Each modem is projected through ExtendToModemDto, which does one status lookup per
        /// modem, and the OData query options then apply to the projected sequence.
        /// </summary>
        [EnableQuery]
        public IActionResult Get() {
            var query = _modemsRepository.SelectModems();
            var dtos = query.Select(c => this.ExtendToModemDto(c));
            return Ok(dtos);
        }

        [Authorize("GrantedUsersOnly")]
        public IActionResult Post([FromBody] ModemCreateViewModel model) {
            var errors = model.Validate();
            if (!errors.IsValid)
                throw new ModelStateException(errors);

            var profile = _modemsRepository.SelectModemProfiles()
                .FirstOrDefault(p => p.Id == model.ProfileId.Value);
            // The profile comes from matching ProfileId against the repository's profiles; the new
            // modem's response uses a fresh ModemStatus, since no stored status is read for it.
            var modem = new Modem(model.Ip, model.Comment, model.MSISDN, model.MeterSerial, model.Enabled.Value, profile);
            _modemsRepository.InsertModem(modem);
            return Created(new ModemDto(modem, new ModemStatus(modem)));
        }

        [Authorize("GrantedUsersOnly")]
        public IActionResult Put(int key, [FromBody] ModemUpdateViewModel model) {
            var errors = model.Validate();
            if (!errors.IsValid)
                throw new ModelStateException(errors);

            var modem = _modemsRepository.FindModemById(key);
            if (modem is null)
                throw new InstanceHolder(key);

            // This must be read before Update overwrites Enabled; it is true only when the stored
            // modem is disabled and the request enables it.
            var isReEnabled = !modem.Enabled && model.Enabled.Value;

            var modemProfile = _modemsRepository.SelectModemProfiles()
                .FirstOrDefault(p => p.Id == model.ProfileId.Value);
            modem.Update(model.Ip, model.Comment, model.MSISDN, model.MeterSerial, model.Enabled.Value, modemProfile);

            // On re-enabling, any stored status is removed, so the response below falls back to a
            // new ModemStatus built from the updated modem.
            if (isReEnabled && _modemsRepository.FindModemStatus(modem.Id) != null) {
                _modemsRepository.DeleteModemStatus(modem.Id);
            }

            _modemsRepository.UpdateModem(modem);
            var modemStatus = _modemsRepository.FindModemStatus(modem.Id) ?? new ModemStatus(modem);
            return Updated(new ModemDto(modem, modemStatus));
        }

        [Authorize("GrantedUsersOnly")]
        [HttpDelete]
        public IActionResult Delete(int key) {
            var modem = _modemsRepository.FindModemById(key);
            if (modem is null)
                throw new InstanceHolder(key);
            // The stored status is deleted first, and only if one exists.
            if (_modemsRepository.FindModemStatus(modem.Id) != null) {
                _modemsRepository.DeleteModemStatus(modem.Id);
            }
            _modemsRepository.DeleteModem(modem);
            return NoContent();
        }

        public IActionResult GetProfiles() {
            var dtos = _modemsRepository.SelectModemProfiles();
            return Ok(dtos);
        }

        [Authorize("GrantedUsersOnly")]
        [HttpPost]
        public IActionResult DeleteBatch([FromBody] ModemDeleteBatchViewModel model) {
            var errors = model.Validate();
            if (!errors.IsValid)
                throw new ModelStateException(errors);
            // Every id is checked before anything is deleted, so one unknown id throws
            // InstanceHolder with that id and no statuses or modems are removed.
            var ids = model.Ids;
            for (int i = 0; i < ids.Length; i++) {
                var id = ids[i];
                if (_modemsRepository.FindModemById(id) is null)
                    throw new InstanceHolder(id);
            }
            _modemsRepository.DeleteModemStatuses(model.Ids);
            _modemsRepository.DeleteModems(model.Ids);
            return NoContent();
        }

        [HttpGet]
        public IActionResult GetSettings() {
            var stuff = _modemsRepository.FindModemsSettings();
            // The single settings object is returned wrapped in a one-element array.
            return Ok(new[] { stuff });
        }

        public IActionResult GetComPorts() {
            // Lists the serial port names present on the machine running this app, for choosing
            // the ComPort setting.
            var ports = SerialPort.GetPortNames();
            return Ok(ports);
        }

        [Authorize("GrantedUsersOnly")]
        [HttpPost]
        public IActionResult UpdateSettings([FromBody] ModemsSettingsUpdateViewModel model) {
            var errors = model.Validate();
            if (!errors.IsValid)
                throw new ModelStateException(errors);
            var dto = new ModemsSettings(
                model.ComPort,
                model.PeriodicityMins.Value,
                model.AttemptsBeforeDisable.Value,
                model.DelayBetweenAttemptsMins.Value,
                model.DelayBetweenPingsSecs.Value,
                model.DelayBetweenSmsSecs.Value
            );

            _modemsRepository.UpdateModemSettings(dto);
            return NoContent();
        }

        /// <summary>
        /// Counts modems per DTO Status: five modems whose DTOs carry two of one status and three
        /// of another yield two ModemsAggrDto entries, with counts 2 and 3.
        /// </summary>
        public IActionResult GetAggr() {
            var dtos = _modemsRepository.SelectModems()
                .Select(m => this.ExtendToModemDto(m))
                .GroupBy(d => d.Status)
                .Select(g => new ModemsAggrDto(g.Key, g.Count()));
            return Ok(dtos);
        }

        /// <summary>
        /// Uses the stored status when the repository has one, otherwise a new ModemStatus built
        /// from the modem.
        /// </summary>
        private ModemDto ExtendToModemDto(Modem m) {
            var modem = m;
            var modemStatus = _modemsRepository.FindModemStatus(m.Id) ?? new ModemStatus(m);
            return new ModemDto(modem, modemStatus);
        }
    }
}
