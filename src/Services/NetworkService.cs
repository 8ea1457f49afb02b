/*
 * Sends each request as a JSON POST to BASE_ENDPOINT plus "/" and the endpoint's enum name, and
 * deserializes the JSON reply into the requested type. A non-empty session token from a
 * LoginResponse is kept in this instance and sent as a "sesion" header on its later calls. Every
 * failure is rethrown, after its message is shown on the current page when showError is set.
 */
using System.Text;
using System.Text.Json;
using VirtualCard.Helpers;
using VirtualCard.Helpers.Enums;
using VirtualCard.Models.Http.Response;
using VirtualCard.Services.Interfaces;

namespace VirtualCard.Services
{
    public class NetworkService : INetworkService
    {
        /// <summary>The two company servers that the login page switches between; a run points them at its own server.</summary>
        public static string NET_ONE_ENDPOINT = "https://one.backend.example:8092";
        public static string NET_SIX_ENDPOINT = "https://six.backend.example:81";

        /// <summary>
        /// This field is read once, when the class initializes, from the stored IsNetOne flag.
        /// Changing the flag later does not move it; only assigning BASE_ENDPOINT does.
        /// </summary>
        public static string BASE_ENDPOINT = Preferences.Get("IsNetOne", false) ? NET_ONE_ENDPOINT : NET_SIX_ENDPOINT;

        private readonly HttpClient client = new();
        private string sesion;

        public async Task<ResultType> Get<ResultType, RequestType>(RequestType request, Endpoints endpoints, bool showError = false)
        {
            try
            {
                HttpRequestMessage message = new(HttpMethod.Post, BASE_ENDPOINT + "/" + endpoints.ToString())
                {
                    Content = new StringContent(JsonSerializer.Serialize(request), Encoding.UTF8, "application/json")
                };
                if (sesion != null) message.Headers.Add("sesion", sesion);

                HttpResponseMessage response = await client.SendAsync(message);
                // A non-2xx status throws here and goes through the same show-and-rethrow path as
                // a network failure.
                response.EnsureSuccessStatusCode();
                ResultType result = JsonSerializer.Deserialize<ResultType>(await response.Content.ReadAsStringAsync());

                if (result is LoginResponse login && !string.IsNullOrEmpty(login.sesion)) sesion = login.sesion;

                return result;
            }
            catch (Exception ex)
            {
                if (showError) Settings.CurrentPage.ShowError(ex.Message);
                throw;
            }
        }
    }
}
