using System.Collections.Generic;

public class RestUrls
{
    private static readonly Dictionary<ApiType, string> _urlMap = new Dictionary<ApiType, string>
    {
        { ApiType.GetListById, "https://127.0.0.1/rest_api/SpECM/GetListById" },
        { ApiType.InsertECM, "https://127.0.0.1/rest_api/SpECM/InsertECM" },
        { ApiType.GetECMById, "https://127.0.0.1/rest_api/SpECM/GetECMById" },
    };

    /// <summary>
    /// An ApiType with no entry throws KeyNotFoundException, which PostAsync reports as a failed
    /// response.
    /// </summary>
    public static string GetUrl(ApiType apiType)
    {
        return _urlMap[apiType];
    }
}
