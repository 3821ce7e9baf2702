/*
 * Builds property descriptors from a selector lambda by inspecting its expression tree, without
 * running it. A single member, a boxed member or an anonymous-type projection each yields
 * camel-cased member names in source order. Any other body shape gives an empty list.
 */
using System.Linq.Expressions;

namespace ExtWebView2.Common.Models;

public static class ApiPropertyHelper
{
    public static List<ApiPropertyDescriptor> Create<T>(Expression<Func<T, object>> selector)
    {
        var list = new List<ApiPropertyDescriptor>();
        switch (selector.Body)
        {
            // 支持 new { x.Id, x.Name }
            case NewExpression newExpr:
            {
                foreach (var arg in newExpr.Arguments)
                {
                    switch (arg)
                    {
                        case MemberExpression memberExpr:
                            list.Add(new ApiPropertyDescriptor() { Name = ToCamelCase(memberExpr.Member.Name) });
                            break;
                        // A member wrapped in a conversion yields the name of its inner member.
                        // Arguments of any other kind, such as a method call, add nothing.
                        case UnaryExpression { Operand: MemberExpression operand }:
                            list.Add(new ApiPropertyDescriptor() { Name = ToCamelCase(operand.Member.Name) });
                            break;
                    }
                }

                break;
            }
            // 支持单字段返回，比如 x => x.Name
            case MemberExpression memberExpr:
                list.Add(new ApiPropertyDescriptor() { Name = ToCamelCase(memberExpr.Member.Name) });
                break;
            // 值类型装箱
            case UnaryExpression { Operand: MemberExpression boxedMember }:
                list.Add(new ApiPropertyDescriptor() { Name = ToCamelCase(boxedMember.Member.Name) });
                break;
        }

        return list;
    }

    /// <summary>
    /// Lowers only the first character, unlike StringExt.ToCamelCase, which also splits on
    /// separators: Id becomes id and URL becomes uRL.
    /// </summary>
    private static string ToCamelCase(string s) =>
        string.IsNullOrEmpty(s) || char.IsLower(s[0])
            ? s
            : char.ToLowerInvariant(s[0]) + s.Substring(1);
}
