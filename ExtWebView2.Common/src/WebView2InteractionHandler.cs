/*
 * Base class that lets a derived class receive messages posted by page script and send messages
 * back. RegisterToWebView scans the derived type for methods marked with
 * WebMessageMethodAttribute, compiles a call delegate for each, then subscribes to
 * WebMessageReceived. The action of each incoming message is prefixed with "On" to find its
 * method, and the message data is converted to the type of the first parameter. PostMessage sends
 * messages the other way, naming the action after the calling method, and Dispose unsubscribes.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using ExtWebView2.Common.Attributes;
using ExtWebView2.Common.Models;
using Microsoft.Web.WebView2.Core;

namespace ExtWebView2.Common;

public abstract class WebView2InteractionHandler: IDisposable
{
    /// <summary>
    /// An action "save" looks up "Onsave", which the case-insensitive map resolves to a method
    /// named OnSave.
    /// </summary>
    private const string WebMessageMethodPrefix = "On";
    /// <summary>
    /// Keyed by method name. With overloads, TryAdd keeps whichever comes first and drops the rest.
    /// </summary>
    private readonly ConcurrentDictionary<string, ActionInfo> _actionMap = new(StringComparer.OrdinalIgnoreCase);
    private JsonSerializerOptions options = new() {PropertyNameCaseInsensitive = true};

    protected CoreWebView2? WebView { get; private set; }

    // 2. 注册到 WebView2 对象
    public void RegisterToWebView(CoreWebView2 webView)
    {
        WebView = webView ?? throw new ArgumentNullException(nameof(webView));
        // The map is filled before subscribing, so no message is dispatched against an empty map.
        // Each call adds another subscription.
        InitializeActionMap();
        WebView.WebMessageReceived += WebMessageReceived;
    }

    private void InitializeActionMap()
    {
        foreach (var method in GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic |
                                                    BindingFlags.Instance)
                     .Where(m => m.GetCustomAttribute<WebMessageMethodAttribute>() is not null).ToArray())
        {
            var methodName = method.Name;
            var parameters = method.GetParameters();
            var paramExpressions = new ParameterExpression[parameters.Length];
            var castArgs = new Expression[parameters.Length];

            for (var i = 0; i < parameters.Length; i++)
            {
                // Each parameter is taken as object and cast to its declared type. The delegate is
                // compiled once per method and bound to this instance, so no reflection lookup
                // happens per message.
                paramExpressions[i] = Expression.Parameter(typeof(object), parameters[i].Name);
                castArgs[i] = Expression.Convert(paramExpressions[i], parameters[i].ParameterType);
            }

            var methodCall = Expression.Call(Expression.Constant(this), method, castArgs);
            var lambda = Expression.Lambda(methodCall, paramExpressions).Compile();

            var actionInfo = new ActionInfo {MethodDelegate = lambda, Parameters = parameters};
            _actionMap.TryAdd(methodName, actionInfo);
        }
    }

    // 4. 处理来自前端的消息
    private void WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs args)
    {
        try
        {
            var messageRoot = JsonDocument.Parse(args.WebMessageAsJson).RootElement;
            // Both messageId and action must be present; otherwise GetProperty throws, and the
            // error ends up in OnError.
            var messageId = messageRoot.GetProperty("messageId").GetString(); // 用于请求-响应模型
            var action = messageRoot.GetProperty("action").GetString();

            if (string.IsNullOrWhiteSpace(action))
            {
                throw new Exception($"Action {action} not found in message");
            }

            // Actions with no matching method are ignored.
            if (!_actionMap.TryGetValue(WebMessageMethodPrefix + action, out var actionInfo))
                return;

            var parameters = actionInfo.Parameters;
            var invokeArgs = new object?[parameters.Length];

            // Only the first parameter is filled from data, which must then be present; any
            // further parameters are passed null.
            if (parameters.Length > 0)
            {
                var dataProp = messageRoot.GetProperty("data");
                var firstParam = parameters[0];
                invokeArgs[0] = dataProp.To(firstParam.ParameterType, options); // 反序列化为目标类型
            }

            // Exceptions thrown inside the method arrive wrapped in TargetInvocationException. Any
            // returned value, including a Task, is discarded.
            actionInfo.MethodDelegate.DynamicInvoke(invokeArgs);
        }
        catch (Exception e)
        {
            OnError(e);
        }
    }

    /// <summary>
    /// Every dispatch failure arrives here. The default does nothing, so errors go unreported
    /// unless a derived class overrides this.
    /// </summary>
    protected virtual void OnError(Exception ex)
    {
        
    }

    protected void PostMessage<T>(T payload, [CallerMemberName] string callerName = "")
    {
        // When called from StatusChanged, the action is statusChanged. The message id is a new
        // GUID written as 32 hex digits.
        var actionName = callerName.ToCamelCase();
        var messageId = Guid.NewGuid().ToString("N");

        var message = new WebMessage<T>
        {
            Action = actionName,
            MessageId = messageId,
            Data = payload
        };

        // Default options are used: envelope names come from JsonPropertyName, but the payload's
        // own properties keep their C# casing.
        var json = JsonSerializer.Serialize(message);
        // Does nothing before RegisterToWebView has been called.
        WebView?.PostWebMessageAsJson(json);
    }

    public void Dispose()
    {
        if (WebView != null)
            WebView.WebMessageReceived -= WebMessageReceived;
    }

    private class ActionInfo
    {
        public Delegate MethodDelegate { get; set; } = null!;
        public ParameterInfo[] Parameters { get; set; } = null!;
    }
}
