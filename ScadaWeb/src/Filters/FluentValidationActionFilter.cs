/*
 * Runs before MVC actions and validates each non-null action argument with the FluentValidation
 * validator registered in DI for its runtime type. If the argument has no validator and is a
 * non-string collection, each non-null element is validated against its element type instead.
 * Errors from all arguments are gathered into one dictionary keyed by argument path. If any exist,
 * the action is skipped and a 400 response is returned. The request's abort token is passed to
 * every async validation.
 */
using FluentValidation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Collections;

namespace Scada.Web.Filters;

public sealed class FluentValidationActionFilter : IAsyncActionFilter
{
    private readonly IServiceProvider _sp;

    public FluentValidationActionFilter(IServiceProvider sp)
    {
        _sp = sp;
    }

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var errors = new Dictionary<string, List<string>>();
        var ct = context.HttpContext.RequestAborted;

        foreach (var (name, arg) in context.ActionArguments)
        {
            if (arg is null) continue;

            var argType = arg.GetType();

            // 1) 优先：实参本身的验证器
            var foundForArg = await TryValidateObject(argType, arg, name, errors, ct);
            // If a validator exists for the whole argument, its elements are not validated
            // separately, even when the argument is a collection.
            if (foundForArg) continue;

            // 2) 其次：如果实参是集合，验证“元素类型”（List<T> 也会在这里被验证）
            if (arg is IEnumerable enumerable && argType != typeof(string))
            {
                var elemType = GetEnumerableElementType(argType);
                if (elemType is not null)
                {
                    var idx = 0;
                    foreach (var item in enumerable)
                    {
                        // The index still advances for null items, so keys match positions. With
                        // items [x, null, y], y is reported as "items[2]".
                        if (item is null) { idx++; continue; }
                        var itemName = $"{name}[{idx}]";
                        await TryValidateObject(elemType, item, itemName, errors, ct);
                        idx++;
                    }
                }
            }
        }

        // The response body is { code: 400, message, details }, where details maps each key to an
        // array of messages.
        if (errors.Count > 0)
        {
            var problem = new
            {
                code = 400,
                message = "Validation failed.",
                details = errors.ToDictionary(kv => kv.Key, kv => kv.Value.ToArray())
            };
            context.Result = new BadRequestObjectResult(problem);
            return;
        }

        // The action runs only when no argument produced an error.
        await next();
    }

    private async Task<bool> TryValidateObject(Type targetType, object? instance, string name,
                                               Dictionary<string, List<string>> errors, CancellationToken ct)
    {
        // For a List<Foo> argument this builds IValidator<List<Foo>>. Only a validator registered
        // for that exact closed type is found.
        var validatorType = typeof(IValidator<>).MakeGenericType(targetType);

        // 关键：从 DI 查找是否为该具体类型注册了验证器
        var validator = _sp.GetService(validatorType) as IValidator;
        if (validator is null)
            return false;

        // The validator is driven through the non-generic IValidator interface, so the instance is
        // wrapped in a ValidationContext<object>.
        var result = await validator.ValidateAsync(new ValidationContext<object>(instance!), ct);
        if (!result.IsValid)
        {
            foreach (var err in result.Errors)
            {
                // 支持属性级错误；根级错误（PropertyName 为空）归到 name 下
                var key = string.IsNullOrWhiteSpace(err.PropertyName) ? name : $"{name}.{err.PropertyName}";
                if (!errors.TryGetValue(key, out var list))
                {
                    list = new List<string>();
                    errors[key] = list;
                }
                list.Add(err.ErrorMessage);
            }
        }
        // Returns true whenever a validator was found, even if validation failed. The caller uses
        // this only to decide whether to also check elements.
        return true;
    }

    private static Type? GetEnumerableElementType(Type type)
    {
        if (type.IsArray) return type.GetElementType();

        // The type itself is added to the list because an interface type such as IEnumerable<Foo>
        // does not list itself among its own interfaces. The first IEnumerable<T> found supplies
        // T.
        var iface = type.GetInterfaces().Concat(new[] { type })
            .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>));

        return iface?.GetGenericArguments()[0];
    }
}
