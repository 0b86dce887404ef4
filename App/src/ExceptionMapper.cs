/*
 * Turns exceptions into ApiResponse values, builds ApplicationException messages from
 * ResourceStrings format strings, and builds dotted property paths from lambda expressions.
 * ToObjectOrThrow, ThrowWrapped and CreateInvalidValueArgumentException all choose their text
 * through CreateWrappedException, so the message rules are kept in one place.
 */
using System;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal static class ExceptionMapper
{
    public static ApiResponse MapException(Exception ex)
    {
        // A null exception stands for success, so the OK response is returned.
        if (ex == null)
        {
            return ApiResponse.OkResponse;
        }
        // The `is` test also matches subclasses; their Message reaches the caller, while any other
        // exception gets the generic failed response.
        if (ex is ApplicationException)
        {
            return ApiResponse.CreateError(ex.Message, Array.Empty<object>());
        }
        return ApiResponse.FailedResponse;
    }

    /// <exception cref="ApplicationException"/>
    public static T ToObjectOrThrow<T>(JObject jo, bool requestMustBeSuccessfull, string description) where T : class
    {
        if (jo == null)
        {
            // With no JObject, ThrowWrapped throws with a null inner exception, so the text comes
            // from description alone; otherwise null is returned.
            if (requestMustBeSuccessfull)
            {
                ThrowWrapped(description, null, false);
            }
            return null;
        }
        try
        {
            return jo.ToObject<T>();
        }
        catch (JsonSerializationException ex)
        {
            // A serialization error's message is shown in the text; any other exception's message
            // is hidden, though both are kept as the inner exception.
            throw CreateWrappedException(description, ex, false);
        }
        catch (Exception ex)
        {
            throw CreateWrappedException(description, ex, hideInnerMessage: true);
        }
    }

    /// <exception cref="ApplicationException"/>
    public static void ThrowWrapped(string userMsg, Exception e, bool hideInnerMessage)
    {
        throw CreateWrappedException(userMsg, e, hideInnerMessage);
    }

    /// <exception cref="ApplicationException"/>
    public static void ThrowFormatted(string userMsg, string errMsg)
    {
        // Uses the same format string and arguments as the userMsg-plus-inner-message case of
        // CreateWrappedException, but attaches no inner exception.
        var txt = ResourceStrings.GetFourthString();
        throw new ApplicationException(string.Format(txt, userMsg, errMsg));
    }

    public static ApplicationException CreateWrappedException(string userMsg, Exception e, bool hideInnerMessage)
    {
        string txt;
        // Four texts: no userMsg with no shown inner message gives the first string; no userMsg
        // with e.Message gives the second; userMsg alone the third; userMsg with e.Message the
        // fourth. e is kept as InnerException even when hidden.
        if (userMsg == null)
        {
            txt = e == null || hideInnerMessage ? ResourceStrings.GetFirstString() : string.Format(ResourceStrings.GetSecondString(), e.Message);
        }
        else
        {
            txt = e == null || hideInnerMessage ? string.Format(ResourceStrings.GetThirdString(), userMsg) : string.Format(ResourceStrings.GetFourthString(), userMsg, e.Message);
        }
        return new ApplicationException(txt, e);
    }

    /// <summary>
    /// For an argument whose value is not accepted: the message is chosen as CreateWrappedException
    /// chooses it without a user message, and names the argument.
    /// </summary>
    public static ArgumentException CreateInvalidValueArgumentException(string argName, Exception e, bool hideInnerMessage)
    {
        return new ArgumentException(CreateWrappedException(null, e, hideInnerMessage).Message, argName, e);
    }

    public static string GetPropertyPath<TArgs, TProp>(Expression<Func<TArgs, TProp>> expression)
    {
        if (expression == null)
        {
            throw new ArgumentNullException("`expression` was null (check exception message to find property builder)");
        }

        // Example: x => x.A.B, where B carries [JsonProperty("b")], yields "A.b".
        return GetPropertyPath(expression.Body);
    }

    public static string GetPropertyPath<TArgs, TProp>(TArgs args, Expression<Func<TArgs, TProp>> expression)
    {
        // args is not read; passing it lets the compiler infer TArgs.
        return GetPropertyPath<TArgs, TProp>(expression);
    }

    private static string GetPropertyPath(Expression expression)
    {
        var exp = expression as MemberExpression;
        // Only member-access chains are accepted. x => x, a method call, or a value-type property
        // boxed to object (a Convert node) throws here.
        if (exp == null)
        {
            throw new ArgumentOutOfRangeException(nameof(expression), "Should be a member expression");
        }

        var attr = ((JsonPropertyAttribute)Attribute.GetCustomAttribute(exp.Member, typeof(JsonPropertyAttribute)))?.PropertyName;
        var name = attr ?? exp.Member.Name;

        // Recursion stops at the first node that is not a member access, such as the lambda
        // parameter, so the parameter's name never enters the path.
        if (exp.Expression is MemberExpression)
        {
            return GetPropertyPath(exp.Expression) + "." + name;
        }

        return name;
    }
}
