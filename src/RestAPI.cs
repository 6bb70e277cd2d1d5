using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class RestAPI
{
    private readonly HttpClient _httpClient;

    public RestAPI()
    {
        _httpClient = new HttpClient();
    }

    /// <summary>
    /// Never throws: serialization, lookup, network and parse errors all return Fail carrying the
    /// exception message.
    /// </summary>
    public async Task<ApiResponse<JObject>> PostAsync(ApiType apiType, object data)
    {
        try
        {
            string body = JsonConvert.SerializeObject(data);
            string url = RestUrls.GetUrl(apiType);
            HttpContent content = new StringContent(body, Encoding.UTF8, "application/json");
            HttpResponseMessage res = await _httpClient.PostAsync(url, content);
            // Only 200 reaches the parser; any other code, including other 2xx, fails with its
            // enum name, e.g. "NotFound".
            if (res.StatusCode == HttpStatusCode.OK)
            {
                return await HandleResponse(res);
            }

            return ApiResponse<JObject>.Fail(res.StatusCode.ToString());
        }
        catch (Exception ex)
        {
            return ApiResponse<JObject>.Fail(ex.Message);
        }
    }

    /// <summary>
    /// The same call with the answer turned into T (e.g. JObject).
    /// </summary>
    public async Task<ApiResponse<T>> PostAsync<T>(ApiType apiType, object data)
    {
        var res = await PostAsync(apiType, data);
        return res.IsSuccess ? ApiResponse<T>.Success(res.Data.ToObject<T>()) : ApiResponse<T>.Fail(res.Message);
    }

    private async Task<ApiResponse<JObject>> HandleResponse(HttpResponseMessage httpResponse)
    {
        string resStr = await httpResponse.Content.ReadAsStringAsync();
        if (httpResponse.IsSuccessStatusCode)
        {
            // The body must be a JSON object; an array or plain text makes Parse throw, which
            // PostAsync reports as failure.
            return ApiResponse<JObject>.Success(JObject.Parse(resStr));
        }

        return ApiResponse<JObject>.Fail(resStr);
    }
}
