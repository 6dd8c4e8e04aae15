// Stand-in for ServiceStack.Interfaces, which no registry here serves: the request markers and the
// data annotations that the code of this repository uses, nothing more.
using System;

namespace ServiceStack
{
    /// <summary>Marks a request whose response is of type T.</summary>
    public interface IReturn<T> { }

    /// <summary>Marks a request that has no response body.</summary>
    public interface IReturnVoid { }

    /// <summary>The path (and optional verbs) under which a request class is served.</summary>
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
    }
}

namespace ServiceStack.DataAnnotations
{
    /// <summary>The table or column name to use instead of the class or property name.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public class AliasAttribute : Attribute
    {
        public AliasAttribute(string name) { Name = name; }

        public string Name { get; set; }
    }

    /// <summary>A property that is no column.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnoreAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PrimaryKeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RequiredAttribute : Attribute { }

    /// <summary>An enum stored as its number rather than its name.</summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Property)]
    public class EnumAsIntAttribute : Attribute { }
}
