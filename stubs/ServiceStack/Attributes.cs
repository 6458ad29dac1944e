// Stand-in for the parts of ServiceStack.Interfaces that the web-service DTOs use (no registry
// here serves ServiceStack.Interfaces): the documentation and routing attributes, IReturn<T>
// and ResponseStatus. JsonServiceClient reads [Route] to build each request's URL.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ServiceStack
{
    /// <summary>Marks a request DTO whose response is of type <typeparamref name="T"/>.</summary>
    public interface IReturn<T> : IReturn { }

    /// <summary>Marks a request DTO.</summary>
    public interface IReturn { }

    /// <summary>A path and the HTTP verbs that a request DTO is served on.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string path) : this(path, null) { }

        public RouteAttribute(string path, string verbs)
        {
            Path = path;
            Verbs = verbs;
        }

        public string Path { get; set; }
        public string Verbs { get; set; }
        public string Summary { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>Describes a service in the API documentation.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
    public class ApiAttribute : Attribute
    {
        public ApiAttribute() { }
        public ApiAttribute(string description) { Description = description; }
        public string Description { get; set; }
    }

    /// <summary>Describes a DTO member in the API documentation.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class ApiMemberAttribute : Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ParameterType { get; set; }
        public string DataType { get; set; }
        public bool IsRequired { get; set; }
        public bool AllowMultiple { get; set; }
        public string Route { get; set; }
        public string Verb { get; set; }
    }

    /// <summary>The values that a DTO member takes, for the API documentation.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class ApiAllowableValuesAttribute : Attribute
    {
        public ApiAllowableValuesAttribute(string name) { Name = name; }
        public ApiAllowableValuesAttribute(string name, Type enumType) : this(name) { Values = enumType.IsEnum ? Enum.GetNames(enumType) : null; Type = "LIST"; }
        public ApiAllowableValuesAttribute(string name, params string[] values) : this(name) { Values = values; Type = "LIST"; }
        public ApiAllowableValuesAttribute(string name, int min, int max) : this(name) { Min = min; Max = max; Type = "RANGE"; }
        public string Name { get; set; }
        public string Type { get; set; }
        public int? Min { get; set; }
        public int? Max { get; set; }
        public string[] Values { get; set; }
    }

    /// <summary>The error part of a response, as a unit reports it.</summary>
    [DataContract]
    public class ResponseStatus
    {
        [DataMember(Order = 1)] public string ErrorCode { get; set; }
        [DataMember(Order = 2)] public string Message { get; set; }
        [DataMember(Order = 3)] public string StackTrace { get; set; }
        [DataMember(Order = 4)] public List<ResponseError> Errors { get; set; }
    }

    /// <summary>One field error of a <see cref="ResponseStatus"/>.</summary>
    [DataContract]
    public class ResponseError
    {
        [DataMember(Order = 1)] public string ErrorCode { get; set; }
        [DataMember(Order = 2)] public string FieldName { get; set; }
        [DataMember(Order = 3)] public string Message { get; set; }
    }
}

namespace ServiceStack.DataAnnotations
{
    /// <summary>Features of the service host that a DTO can be left out of.</summary>
    [Flags]
    public enum Feature
    {
        None = 0,
        Metadata = 1,
        Soap11 = 2,
        Soap12 = 4,
        Soap = Soap11 | Soap12,
        All = int.MaxValue
    }

    /// <summary>Leaves a DTO out of the named features.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class ExcludeAttribute : Attribute
    {
        public ExcludeAttribute(Feature feature) { Feature = feature; }
        public Feature Feature { get; set; }
    }
}

namespace ServiceStack.Web
{
    /// <summary>The request of the service host, as the DTOs name it.</summary>
    public interface IRequest { }
}
