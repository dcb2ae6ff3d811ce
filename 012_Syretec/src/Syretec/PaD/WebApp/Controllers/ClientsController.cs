/*
 * OData endpoints for clients. Reads come straight from the data storage's Clients collection,
 * from the R2 profile repository, or from Client's status list, while every write requires the
 * GrantedUsersOnly policy. Each write that takes a body first validates its view model, throws
 * ModelStateException with the resulting state when it is invalid, and only then hands the fields
 * to the user use cases, so nothing is changed when validation fails. Create answers through
 * Created with the new client, update through Updated with the changed client, and deletes and
 * unknown-client decisions answer 204.
 */
using System;
using Syretec.PaD.Domain;
using Syretec.PaD.Repository;
using Syretec.PaD.UseCases;
using Syretec.PaD.WebApp.Syretec.PaD.Repository;
using Syretec.PaD.WebApp.ViewModels;
using Microsoft.AspNet.OData;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ModelValidation;

namespace Syretec.PaD.WebApp.Controllers
{
    public class ClientsController : ODataController
    {
        private readonly IDataStorage dataStorage;
        private readonly IUserUseCases userUseCases;
        private readonly IR2ProfileRepository r2ProfileRepository;

        public ClientsController(IDataStorage dataStorage, IUserUseCases userUseCases, IR2ProfileRepository r2ProfileRepository)
        {
            this.dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
            this.userUseCases = userUseCases ?? throw new ArgumentNullException(nameof(userUseCases));
            this.r2ProfileRepository = r2ProfileRepository ?? throw new ArgumentNullException(nameof(r2ProfileRepository));
        }

        /// <summary>
        /// EnableQuery lets OData query options such as $filter and $top apply to the returned
        /// collection.
        /// </summary>
        [EnableQuery]
        public IActionResult Get()
        {
            return this.Ok(this.dataStorage.Clients);
        }

        [Authorize("GrantedUsersOnly")]
        public IActionResult Post([FromBody] ClientCreateViewModel model)
        {
            var a = model.Validate();
            if (!a.IsValid)
            {
                // The request ends here by throwing with the validation state, and CreateClient is
                // never called.
                throw new ModelStateException(a);
            }
            return this.Created<Client>(this.userUseCases.CreateClient(model.Name, model.SerialNumber, model.LocalPortResult, model.ExternalPortNumberResult, model.MSISDN, model.Params));
        }

        [HttpDelete]
        [Authorize("GrantedUsersOnly")]
        public IActionResult Delete(int key)
        {
            // Delete takes only the key, and no validation runs before the use case is called.
            this.userUseCases.DeleteClient(key);
            return this.NoContent();
        }

        [Authorize("GrantedUsersOnly")]
        public IActionResult Put(int key, [FromBody] ClientUpdateViewModel model)
        {
            var a = model.Validate();
            if (!a.IsValid)
            {
                throw new ModelStateException(a);
            }
            // Unlike create, update passes no external port number to the use case.
            return this.Updated<Client>(this.userUseCases.UpdateClient(key, model.Name, model.SerialNumber, model.LocalPortResult, model.MSISDN, model.Params));
        }

        [EnableQuery]
        public IActionResult GetStatuses()
        {
            // The statuses come from a static method on Client, not from storage.
            return this.Ok(Client.GetStatuses());
        }

        [HttpPost]
        [Authorize("GrantedUsersOnly")]
        public IActionResult DeleteBatch([FromBody] ClientDeleteBatchViewModel model)
        {
            var a = model.Validate();
            if (!a.IsValid)
            {
                throw new ModelStateException(a);
            }
            // Batch delete identifies clients by their local ports rather than by key.
            this.userUseCases.DeleteClients(model.LocalPorts);
            return this.NoContent();
        }

        [Authorize("GrantedUsersOnly")]
        [HttpPost]
        public IActionResult AcceptUnknown([FromBody] UnknownClientAcceptViewModel model)
        {
            var r = model.Validate();
            if (!r.IsValid)
            {
                throw new ModelStateException(r);
            }
            // The current external port number and current serial number are passed alongside the
            // new name, serial number, local port, MSISDN and params.
            this.userUseCases.AcceptUnknownClient(model.CurrentExternalPortNumber, model.CurrentSerialNumber, model.Name, model.SerialNumber, model.LocalPortResult, model.MSISDN, model.Params);
            return this.NoContent();
        }

        [HttpPost]
        [Authorize("GrantedUsersOnly")]
        public IActionResult RejectUnknown([FromBody] UnknownClientRejectViewModel model)
        {
            var r = model.Validate();
            if (!r.IsValid)
            {
                throw new ModelStateException(r);
            }
            // Rejection needs only the external port number and the serial number.
            this.userUseCases.RejectUnknownClient(model.ExternalPortNumber, model.SerialNumber);
            return this.NoContent();
        }

        [EnableQuery]
        public IActionResult GetR2Profiles()
        {
            return this.Ok(this.r2ProfileRepository.SelectAll());
        }
    }
}
