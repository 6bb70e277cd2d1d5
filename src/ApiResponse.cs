/// <summary>
/// Built only through Success or Fail. Failures carry default Data, null for JObject; successes
/// carry an empty Message.
/// </summary>
public class ApiResponse<T>
{
    public bool IsSuccess { get; private set; }
    public string Message { get; private set; }
    public T Data { get; private set; }

    private ApiResponse(bool success, T data, string message)
    {
        IsSuccess = success;
        Data = data;
        Message = message;
    }

    public static ApiResponse<T> Success(T data)
    {
        return new ApiResponse<T>(true, data, string.Empty);
    }

    public static ApiResponse<T> Fail(string message)
    {
        return new ApiResponse<T>(false, default(T), message);
    }
}
