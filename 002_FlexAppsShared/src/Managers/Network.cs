/*
 * Performs HTTP GET and POST calls through one shared HttpClient that sends no-cache headers on
 * every request. Each method accepts only an absolute URL and re-escapes it; posts report success
 * as a boolean, while fetches return the body or an empty string. Fetch errors are logged through
 * Log.Write but post errors are not, so a failed log upload does not start more logging.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using Flex.Apps.Logging;
using Flex.Apps.Shared.Json;
using Flex.Apps.Shared.Extensions;

namespace Flex.Apps.Shared.Managers;

public class Network
{
    #region Private Properties
    private static readonly int _defaultConnectionTimeout = 5000;
    private static readonly HttpClient _httpClient = CreateHttpClient();
    #endregion

    #region Public Methods
    public static async Task<string> FetchDataWithTimeOut(string url)
    {
        // Use Extension method for Task to add a timeout like this
        return await FetchData(url).WithTimeout(_defaultConnectionTimeout).ConfigureAwait(false);
    }

    public static async Task<bool> PostData(string url, string postData)
    {
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            url = uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.UriEscaped);

            var requestContent = new StringContent(postData, Encoding.UTF8, "application/json");
            await requestContent.ReadAsStringAsync();
            try
            {
                var response = await _httpClient.PostAsync(url, requestContent).ConfigureAwait(false);
                // Any non-success status throws here and is turned into false by the catch.
                response.EnsureSuccessStatusCode();
                await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        // An unparseable or relative URL fails without a request or a log entry.
        return false;
    }

    public static async Task<bool> PostLogData(string url, Dictionary<string, string> postData)
    {
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            url = uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.UriEscaped);

            // The dictionary becomes a JSON object such as {"logJsonData": "..."}, with keys kept
            // as given.
            var jsonPostData = Json.Convert.SerializeObject(postData);
            var requestContent = new StringContent(jsonPostData, Encoding.UTF8, "application/json");
            await requestContent.ReadAsStringAsync();
            try
            {
                var response = await _httpClient.PostAsync(url, requestContent).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        return false;
    }

    public static async Task<string> FetchData(string url)
    {
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            url = uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.UriEscaped);

            try
            {
                var response = await _httpClient.GetAsync(url).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                // StatusCode is null when no response arrived, such as on a connection failure,
                // and then prints as empty.
                Log.Write(Log.Level.Error, $"Error fetching data from url: {url} - status code is: {ex.StatusCode}");
            }
            catch (Exception ex)
            {
                Log.Write(Log.Level.Error, $"Error fetching data from url: {url} - exception: {ex.Message}");
            }
        }
        else
        {
            Log.Write(Log.Level.Error, $"Error fetching data from url: {url} - invalid url.");
        }
        // Every failure path ends here, so callers cannot tell a failed request from an empty
        // body.
        return string.Empty;
    }

    public static async Task<bool> CanFetchData(string url)
    {
        var content = await FetchDataWithTimeOut(url).ConfigureAwait(false);
        // True only for a non-empty body; failures and empty responses both give false.
        return content?.Length > 0;
    }
    #endregion

    #region Private Methods
    private static HttpClient CreateHttpClient()
    {
        var httpClient = new HttpClient();
        // Default headers go out with every request made through this client, including log posts.
        httpClient.DefaultRequestHeaders.Add("Cache-Control", "no-cache");
        httpClient.DefaultRequestHeaders.Add("Pragma", "no-cache");
        return httpClient;
    }
    #endregion
}
