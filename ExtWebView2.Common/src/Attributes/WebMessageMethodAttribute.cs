/*
 * Marks methods that WebView2InteractionHandler collects by reflection and calls for incoming web
 * messages.
 */
namespace ExtWebView2.Common.Attributes;

[AttributeUsage(AttributeTargets.Method)]
public class WebMessageMethodAttribute : Attribute;
