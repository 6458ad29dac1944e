// Stands in for the real units' web-service routing: the routes are read from the [Route]
// attributes of the request DTOs (Extio3.WebServiceModel and any other DTOs in the same
// assemblies), and a request is bound into its DTO from the path variables, the query string and
// the JSON body, as ServiceStack.Client (stubs/ServiceStack/JsonServiceClient.cs) sends them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.Text;

namespace DeviceStandIn
{
    /// <summary>One route of one request DTO.</summary>
    public sealed class RouteEntry
    {
        internal RouteEntry(Type requestType, Type responseType, string path, string[] verbs)
        {
            RequestType = requestType;
            ResponseType = responseType;
            Path = path;
            Verbs = verbs;
            Segments = path.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            LiteralCount = Segments.Count(s => !IsVariable(s));
        }

        public Type RequestType { get; }

        /// <summary>The T of the DTO's IReturn&lt;T&gt;, or null.</summary>
        public Type ResponseType { get; }

        public string Path { get; }

        /// <summary>The verbs (upper case); empty for every verb.</summary>
        public string[] Verbs { get; }

        internal string[] Segments { get; }
        internal int LiteralCount { get; }

        internal static bool IsVariable(string segment) => segment.StartsWith("{", StringComparison.Ordinal) && segment.EndsWith("}", StringComparison.Ordinal);

        public override string ToString() => $"{string.Join(",", Verbs.DefaultIfEmpty("ANY"))} {Path} -> {RequestType.Name}";
    }

    /// <summary>A request matched to a route: the route and the path variables' values.</summary>
    public sealed class RouteMatch
    {
        internal RouteMatch(RouteEntry route, Dictionary<string, string> variables)
        {
            Route = route;
            Variables = variables;
        }

        public RouteEntry Route { get; }
        public Dictionary<string, string> Variables { get; }
    }

    /// <summary>The routes of the request DTOs, and the binding of requests into them.</summary>
    public sealed class RouteTable
    {
        private readonly List<RouteEntry> routes = new List<RouteEntry>();

        /// <summary>Reads the routes of every request DTO type of the given assemblies.</summary>
        public RouteTable(IEnumerable<Assembly> assemblies)
        {
            foreach (var assembly in assemblies.Distinct())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }

                foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract))
                {
                    var responseType = type.GetInterfaces()
                        .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IReturn<>))
                        ?.GetGenericArguments()[0];
                    foreach (RouteAttribute route in type.GetCustomAttributes(typeof(RouteAttribute), true))
                    {
                        if (string.IsNullOrWhiteSpace(route.Path))
                        {
                            continue;
                        }
                        var verbs = (route.Verbs ?? string.Empty)
                            .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(v => v.ToUpperInvariant()).ToArray();
                        routes.Add(new RouteEntry(type, responseType, route.Path, verbs));
                    }
                }
            }
        }

        public IReadOnlyList<RouteEntry> Routes => routes;

        /// <summary>
        /// The route for this verb and path: of those that match, the one with the most literal
        /// segments (so "/api/users/firstadmin" wins over "/api/users/{UserName}"); null if none.
        /// <paramref name="pathAllowed"/> is set when the path matches a route of another verb.
        /// </summary>
        public RouteMatch Match(string verb, string path, out bool pathAllowed)
        {
            var segments = path.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            RouteMatch best = null;
            pathAllowed = false;

            foreach (var route in routes)
            {
                var variables = MatchSegments(route.Segments, segments);
                if (variables == null)
                {
                    continue;
                }
                pathAllowed = true;
                if (route.Verbs.Length > 0 && !route.Verbs.Contains(verb))
                {
                    continue;
                }
                if (best == null || route.LiteralCount > best.Route.LiteralCount)
                {
                    best = new RouteMatch(route, variables);
                }
            }

            return best;
        }

        private static Dictionary<string, string> MatchSegments(string[] template, string[] segments)
        {
            var variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < template.Length; i++)
            {
                var part = template[i];
                if (RouteEntry.IsVariable(part) && part.EndsWith("*}", StringComparison.Ordinal))
                {
                    // {Name*} takes the rest of the path.
                    variables[part.Substring(1, part.Length - 3)] = string.Join("/", segments.Skip(i));
                    return variables;
                }
                if (i >= segments.Length)
                {
                    return null;
                }
                if (RouteEntry.IsVariable(part))
                {
                    variables[part.Substring(1, part.Length - 2)] = segments[i];
                }
                else if (!string.Equals(part, segments[i], StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }

            return template.Length == segments.Length ? variables : null;
        }

        /// <summary>
        /// The request DTO: the JSON body when there is one, then the query string and the path
        /// variables on top, each value put into the member of that (DataMember or property) name.
        /// </summary>
        public static object Bind(RouteMatch match, string body, IEnumerable<KeyValuePair<string, string>> query)
        {
            var type = match.Route.RequestType;
            object dto = null;
            if (!string.IsNullOrWhiteSpace(body))
            {
                using (Json.Conventions())
                {
                    dto = JsonSerializer.DeserializeFromString(body, type);
                }
            }
            if (dto == null)
            {
                dto = Activator.CreateInstance(type);
            }

            foreach (var pair in query.Concat(match.Variables))
            {
                SetMember(dto, pair.Key, pair.Value);
            }

            return dto;
        }

        private static void SetMember(object dto, string name, string text)
        {
            var type = dto.GetType();
            var isDataContract = type.IsDefined(typeof(DataContractAttribute), true);
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanWrite || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                var dataMember = (DataMemberAttribute)Attribute.GetCustomAttribute(property, typeof(DataMemberAttribute), true);
                if (isDataContract && dataMember == null)
                {
                    continue;
                }
                var memberName = string.IsNullOrEmpty(dataMember?.Name) ? property.Name : dataMember.Name;
                if (string.Equals(memberName, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    property.SetValue(dto, FromText(text, property.PropertyType), null);
                    return;
                }
            }
        }

        /// <summary>A path or query value in the member's type, as the client wrote it (simple values as they read, enums by name, others as JSV).</summary>
        private static object FromText(string text, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                return text;
            }
            if (target.IsEnum)
            {
                return Enum.Parse(target, text, true);
            }
            if (target == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (target.IsPrimitive || target == typeof(decimal))
            {
                return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
            }
            if (target == typeof(Guid))
            {
                return Guid.Parse(text);
            }

            using (Json.Conventions())
            {
                return TypeSerializer.DeserializeFromString(text, type);
            }
        }
    }

    /// <summary>The JSON conventions of the units, as the client uses them.</summary>
    internal static class Json
    {
        /// <summary>Members under their declared (or DataMember) names and enums by name, for this thread until disposed.</summary>
        public static JsConfigScope Conventions() =>
            JsConfig.With(new Config { TreatEnumAsInteger = false, TextCase = TextCase.Default });

        public static string Serialize(object value)
        {
            using (Conventions())
            {
                return value == null ? string.Empty : JsonSerializer.SerializeToString(value, value.GetType());
            }
        }
    }
}
