public class RestAPI
{
    private readonly global::System.Net.Http.HttpClient _httpClient;

    public RestAPI()
    {
        _httpClient = new global::System.Net.Http.HttpClient();
    }

    /// <summary>
    /// Never throws: serialization, lookup, network and parse errors all return Fail carrying the
    /// exception message.
    /// </summary>
    public async global::System.Threading.Tasks.Task<ApiResponse<global::Newtonsoft.Json.Linq.JObject>> PostAsync(ApiType apiType, object data)
    {
        try
        {
            string body = global::Newtonsoft.Json.JsonConvert.SerializeObject(data);
            string url = RestUrls.GetUrl(apiType);
            global::System.Net.Http.HttpContent content = new global::System.Net.Http.StringContent(body, global::System.Text.Encoding.UTF8, "application/json");
            global::System.Net.Http.HttpResponseMessage res = await _httpClient.PostAsync(url, content);
            // Only 200 reaches the parser; any other code, including other 2xx, fails with its
            // enum name, e.g. "NotFound".
            if (res.StatusCode == global::System.Net.HttpStatusCode.OK)
            {
                return await HandleResponse(res);
            }

            return ApiResponse<global::Newtonsoft.Json.Linq.JObject>.Fail(res.StatusCode.ToString());
        }
        catch (global::System.Exception ex)
        {
            return ApiResponse<global::Newtonsoft.Json.Linq.JObject>.Fail(ex.Message);
        }
    }

    /// <summary>
    /// The same call with the answer turned into T (e.g. JObject).
    /// </summary>
    public async global::System.Threading.Tasks.Task<ApiResponse<T>> PostAsync<T>(ApiType apiType, object data)
    {
        var res = await PostAsync(apiType, data);
        return res.IsSuccess ? ApiResponse<T>.Success(res.Data.ToObject<T>()) : ApiResponse<T>.Fail(res.Message);
    }

    private async global::System.Threading.Tasks.Task<ApiResponse<global::Newtonsoft.Json.Linq.JObject>> HandleResponse(global::System.Net.Http.HttpResponseMessage httpResponse)
    {
        string resStr = await httpResponse.Content.ReadAsStringAsync();
        if (httpResponse.IsSuccessStatusCode)
        {
            // The body must be a JSON object; an array or plain text makes Parse throw, which
            // PostAsync reports as failure.
            return ApiResponse<global::Newtonsoft.Json.Linq.JObject>.Success(global::Newtonsoft.Json.Linq.JObject.Parse(resStr));
        }

        return ApiResponse<global::Newtonsoft.Json.Linq.JObject>.Fail(resStr);
    }
}
