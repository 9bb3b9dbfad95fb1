/*
 * Opens an Exchange Web Services client for Office 365. GetAccessToken runs the MSAL
 * client-credentials flow with the app id, secret and tenant. GetEWSClientAsync then pairs that
 * token with the user name in an OAuthNetworkCredential. Token failures are written to the console
 * and come back as a null token rather than an exception.
 */
using Microsoft.Identity.Client;
using System;
using System.Net;
using System.Threading.Tasks;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Clients;

namespace BelveNia.Helpers
{
    internal class ConnectionManager
    {
        public static async Task<IEWSClient> GetEWSClientAsync(AccessParameters accessParameters)
        {
            string accessToken = await GetAccessToken(accessParameters);

            NetworkCredential credentials = new OAuthNetworkCredential(accessParameters.UserName, accessToken);
            IEWSClient client = EWSClient.GetEWSClient("https://outlook.office365.com/EWS/Exchange.asmx", credentials);
            if (client != null)
                client.Timeout = 10000000;
            else
                await BelveNia.Views.MessageBox.ShowAsync(null, "Invalid Credentials!", "Error", false, "OK");
            return client;
        }



        public static async Task<string> GetAccessToken(AccessParameters accessParameters)
        {
            var app = ConfidentialClientApplicationBuilder
                .Create(accessParameters.AppId)
                .WithClientSecret(accessParameters.ClientSecret)
                .WithTenantId(accessParameters.TenantId)
                .Build();

            try
            {
                // Client-credentials tokens act as the application itself rather than a signed-in
                // user, which is why the scope is a resource's .default scope.
                var result = await app.AcquireTokenForClient(accessParameters.Scopes).ExecuteAsync();
                return result.AccessToken;
            }
            catch (MsalException msalEx)
            {
                Console.WriteLine($"Error acquiring access token: {msalEx}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
            }

            return null;
        }
    }
}
