using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Deployment.WindowsInstaller;
using ZenveTo;

// Does Windows Installer's part: a session with the given CustomActionData and properties, the custom action called with it,
// then the action's result and every session property.
if (args.Length < 2)
{
    Console.Error.WriteLine("Usage: CustomActionHost <CustomActionName> \"<CustomActionData>\" [PROPERTY=value ...]");
    return 2;
}

MethodInfo action = typeof(CustomActions).GetMethod(args[0], BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(Session) }, null);
if (action?.GetCustomAttribute<CustomActionAttribute>() == null)
{
    Console.Error.WriteLine($"No custom action named {args[0]}.");
    return 2;
}

var properties = new Dictionary<string, string> { ["CustomActionData"] = args[1] };
foreach (string property in args.Skip(2))
{
    int equals = property.IndexOf('=');
    if (equals < 1)
    {
        Console.Error.WriteLine($"A property is NAME=value, not {property}.");
        return 2;
    }
    properties[property.Substring(0, equals)] = property.Substring(equals + 1);
}

var result = (ActionResult)action.Invoke(null, new object[] { new Session(properties) });
Console.WriteLine(result);
foreach (var property in properties)
{
    Console.WriteLine($"{property.Key}={property.Value}");
}
return 0;
