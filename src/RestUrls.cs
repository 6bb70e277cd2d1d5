using System.Collections.Generic;
using System.Configuration;

public class RestUrls
{
    private static readonly Dictionary<ApiType, string> _urlMap = new Dictionary<ApiType, string>
    {
        { ApiType.BillkeyRegister, ConfigurationManager.AppSettings["BillingApiUrl"] + "billkey" },
        { ApiType.BillPay, ConfigurationManager.AppSettings["BillingApiUrl"] + "pay" },
        { ApiType.BillPayCancel, ConfigurationManager.AppSettings["BillingApiUrl"] + "cancel" },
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
