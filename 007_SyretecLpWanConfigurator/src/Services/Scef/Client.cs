using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syretec.LpWan.Configurator.Dto.Scef;

namespace Syretec.LpWan.Configurator.Services.Scef
{
    /// <summary>
    /// The 3GPP NIDD resources: {base}/{scsAsId}/configurations (list, create) and
    /// {base}/{scsAsId}/configurations/{configId} (delete), with basic credentials.
    /// </summary>
    public class Client : IClient
    {
        /// <summary>
        /// The Z is a literal, so the value is not converted to UTC. No fractional seconds are
        /// written.
        /// </summary>
        public const string DurationFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        private readonly string _baseUri;
        /// <summary>
        /// One HttpClient per Client. The Basic credentials sit on its default headers, so every
        /// request carries them.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient();

        public Client(string baseUri, string username, string password)
        {
            // Trailing slashes are dropped so each built path has a single '/' between parts.
            _baseUri = baseUri.TrimEnd('/');
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
        }

        public async Task<bool> CheckConnectionAsync(string scsAsId)
        {
            // Only the status code counts, and any non-success status gives false. Network
            // failures still throw HttpRequestException.
            using (var response = await _httpClient.GetAsync(ConfigurationsUri(scsAsId)))
                return response.IsSuccessStatusCode;
        }

        public async Task<ConfigurationsDto> GetConfigurationsAsync(string scsAsId)
        {
            using (var response = await _httpClient.GetAsync(ConfigurationsUri(scsAsId)))
            {
                await EnsureSuccess(response);
                // The body must be a JSON array; anything else makes JArray.Parse throw.
                var items = JArray.Parse(await response.Content.ReadAsStringAsync());
                // ConfigId is the last segment of an item's "self" link, so
                // ".../configurations/42/" gives "42", and it is null when "self" is absent.
                // Json.NET may parse duration as a date, so it is formatted back with
                // DurationFormat.
                return new ConfigurationsDto
                {
                    Configurations = items.Select(i => new ConfigurationsDto.Configuration
                    {
                        ConfigId = ((string)i["self"])?.TrimEnd('/').Split('/').Last(),
                        ScsAsId = scsAsId,
                        ExternalId = (string)i["externalId"],
                        NotificationDestination = (string)i["notificationDestination"],
                        Duration = i["duration"]?.Type == JTokenType.Date ? ((DateTime)i["duration"]).ToString(DurationFormat, CultureInfo.InvariantCulture) : (string)i["duration"]
                    }).ToList()
                };
            }
        }

        public async Task CreateConfiguration(string scsAsId, string externalId, DateTime duration, string notificationUri)
        {
            // reliableDataService is always sent as false.
            var body = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "externalId", externalId },
                { "duration", duration.ToString(DurationFormat, CultureInfo.InvariantCulture) },
                { "notificationDestination", notificationUri },
                { "reliableDataService", false }
            });
            using (var response = await _httpClient.PostAsync(ConfigurationsUri(scsAsId), new StringContent(body, Encoding.UTF8, "application/json")))
                await EnsureSuccess(response);
        }

        public async Task DeletConfiguration(string scsAsId, string configId)
        {
            // configId is escaped so it stays a single path segment.
            using (var response = await _httpClient.DeleteAsync(ConfigurationsUri(scsAsId) + "/" + Uri.EscapeDataString(configId)))
                await EnsureSuccess(response);
        }

        private string ConfigurationsUri(string scsAsId) => $"{_baseUri}/{Uri.EscapeDataString(scsAsId)}/configurations";

        private static async Task EnsureSuccess(HttpResponseMessage response)
        {
            // Status, reason and response body go into the exception, so the caller sees what the
            // SCEF answered.
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"SCEF: {(int)response.StatusCode} {response.ReasonPhrase} {await response.Content.ReadAsStringAsync()}", null, response.StatusCode);
        }
    }
}
