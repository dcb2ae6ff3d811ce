using Syretec.PaD.Repository;
using Syretec.PaD.UseCases;
using Microsoft.AspNet.OData;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using Syretec.PaD.Domain;
using Syretec.PaD.WebApp.ViewModels;
using ModelValidation;


namespace Syretec.PaD.WebApp.Controllers
{
    /// <summary>
    /// Get and Post are open to any caller for reading, while Post and Delete require the
    /// GrantedUsersOnly policy.
    /// </summary>
    public class ExternalPortsController : ODataController
    {
        private readonly IDataStorage _dataStorage;
        private readonly IUserUseCases _userUseCases;

        public ExternalPortsController(IDataStorage dataStorage, IUserUseCases userUseCases)
        {
            _dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
            this._userUseCases = userUseCases ?? throw new ArgumentNullException(nameof(userUseCases));
        }

        /// <summary>
        /// Получить все external ports.
        /// </summary>
        /// <returns>Список ExternalPort.</returns>
        /// <response code="200">Список external ports.</response>
        [EnableQuery]
        public IActionResult Get()
        {
            // EnableQuery applies OData options such as filter and top to this collection, so the
            // storage is returned unmaterialized.
            return Ok(_dataStorage.ExternalPorts);
        }

        /// <summary>
        /// Получить external port по его номеру.
        /// </summary>
        /// <param name="key">Номер порта.</param>
        /// <returns>ExternalPort.</returns>
        /// <response code="200">External port.</response>
        [EnableQuery]
        public IActionResult Get(int key)
        {
            // An unknown key yields 200 with a null body rather than 404, unlike GetClientsCount.
            return Ok(_dataStorage.ExternalPorts.FirstOrDefault(p => p.PortNumber == key));
        }

        /// <summary>
        /// Получение количества клиентов, привязанных к указанному внешнему порту.
        /// </summary>
        /// <param name="key">Номер порта.</param>
        /// <returns>Клиентов.</returns>
        /// <response code="200">Количество клиентов.</response>
        /// <response code="404">External port не найден.</response>
        [EnableQuery]
        public IActionResult GetClientsCount([FromODataUri] int key)
        {
            // Port numbers are treated as unique; only the first match is used.
            var externalPort = _dataStorage.ExternalPorts.FirstOrDefault(ep => ep.PortNumber == key);

            if (externalPort == null)
                return NotFound();

            return Ok(ClientsCountDto.FromExternalPort(externalPort));
        }

        /// <summary>
        /// Получение доступных к использованию типов устройств.
        /// </summary>
        /// <returns>Массив типов устройств.</returns>
        /// <response code="200">Типы устройств.</response>
        [EnableQuery]
        public IActionResult GetClientTypes()
        {
            return Ok(ExternalPort.GetClientTypes());
        }

        /// <summary>
        /// Создание нового external port-а с тем номером, который указан в UserDefinedNumber.
        /// </summary>
        /// <param name="model">&lt;c&gt;UserDefinedNumber&lt;/c&gt; - порт, на создание которого у пользователя есть разрешение.</param>
        /// <returns>&lt;c&gt;ExternalPortCreateViewModel&lt;/c&gt;</returns>
        /// <response code="200">Созданный порт.</response>
        /// <response code="409">Такой порт уже создан.</response>
        [HttpPost]
        [Authorize(Policy = "GrantedUsersOnly")]
        public IActionResult Post([FromBody] ExternalPortCreateViewModel model)
        {
            // Validation runs before any use case call; an invalid model raises
            // ModelStateException instead of returning a result, so nothing is created.
            var validateResult = model.Validate();
            if (!validateResult.IsValid)
            {
                throw new ModelStateException(validateResult);
            }

            // The client type is cast straight to R2ClientType, so it relies on Validate having
            // checked that ClientTypeResult is a defined value of that enum; duplicate ports
            // surface as 409 from the use case.
            var externalPort =
                _userUseCases.CreateExternalPort(model.PortNumberResult, (ServerRouter.Description.R2ClientType) model.ClientTypeResult);

            return Created(externalPort);
        }

        /// <summary>
        /// Удаление порта, выделенного для удалённого клиента.
        /// </summary>
        /// <param name="key">Номер порта.</param>
        /// <returns>Ничего.</returns>
        /// <response code="204">Порт выделенного клиента удалён.</response>
        /// <response code="401">Пользователь не авторизован.</response>
        /// <response code="403">Пользователь не имеет прав на данное действие.</response>
        [Authorize(Policy = "GrantedUsersOnly")]
        public IActionResult Delete(int key)
        {
            // No existence check happens here; what an unknown port does is left to
            // DeleteExternalPort, and 204 is returned only if it does not throw.
            _userUseCases.DeleteExternalPort(key);
            return NoContent();
        }
    }
}
