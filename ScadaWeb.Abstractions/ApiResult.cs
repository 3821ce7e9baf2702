/*
 * Result envelope for router responses: Code 0 with "Success", or -1 with an error message, plus a
 * generic subclass that adds Data. The generic Success and Fail hide the base factories, so
 * ApiResult<T>.Fail returns the typed form.
 */
namespace ExtWebView2.Common.Router;

public class ApiResult
{
    /// <summary>
    /// The setters are internal, so code outside the assembly can set these values only through the
    /// factories.
    /// </summary>
    public int Code { get; internal set; } = 0;
    public string Message { get; internal set; } = "Success";

    public static ApiResult Success() => new();
    
    public static ApiResult Fail(string message) => new()
    {
        Code = -1,
        Message = message,
    };
    
    public static ApiResult<T?> Success<T>(T? result) => ApiResult<T?>.Success(result);
}

public class ApiResult<TData> : ApiResult
{
    public TData? Data { get; private set; }
    public new static ApiResult<TData> Success(TData? data = default) => new()
    {
        Data = data
    };


    public new static ApiResult<TData> Fail(string message) => new()
    {
        Code = -1,
        Message = message,
        Data = default
    };
}
