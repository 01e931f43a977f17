// Stand-in for Google.Apis.PeopleService.v1, the People v1 client library, which no registry here
// serves. It holds only the members the Gmail action (017) calls, built on the served Google.Apis
// requests: people.get and people.connections.list are sent as REST calls to the service's BaseUri
// (Google's, unless the initializer names another).
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.PeopleService.v1
{
    public class PeopleServiceService : BaseClientService
    {
        public PeopleServiceService(Initializer initializer) : base(initializer)
        {
            People = new PeopleResource(this);
        }

        public virtual PeopleResource People { get; }

        public override string Name => "people";

        public override string BaseUri => GetEffectiveUri(BaseUriOverride, "https://people.googleapis.com/");

        public override string BasePath => "";

        public override string BatchUri => GetEffectiveUri(null, "https://people.googleapis.com/batch");

        public override string BatchPath => "batch";

        public override IList<string> Features => new string[0];

        public static class Scope
        {
            public const string ContactsReadonly = "https://www.googleapis.com/auth/contacts.readonly";

            public const string UserinfoEmail = "https://www.googleapis.com/auth/userinfo.email";

            public const string UserinfoProfile = "https://www.googleapis.com/auth/userinfo.profile";
        }
    }

    public class PeopleResource
    {
        private readonly IClientService service;

        public PeopleResource(IClientService service)
        {
            this.service = service;
            Connections = new ConnectionsResource(service);
        }

        public virtual ConnectionsResource Connections { get; }

        public virtual GetRequest Get(string resourceName)
        {
            return new GetRequest(service, resourceName, "v1/{+resourceName}");
        }

        /// <summary>
        /// A GET of one resource name with the personFields query, shared by both requests.
        /// </summary>
        public abstract class PersonFieldsRequest<TResponse> : ClientServiceRequest<TResponse>
        {
            private readonly string restPath;

            protected PersonFieldsRequest(IClientService service, string resourceName, string restPath) : base(service)
            {
                ResourceName = resourceName;
                this.restPath = restPath;
                InitParameters();
            }

            [RequestParameter("resourceName", RequestParameterType.Path)]
            public virtual string ResourceName { get; private set; }

            [RequestParameter("personFields", RequestParameterType.Query)]
            public virtual string PersonFields { get; set; }

            public override string HttpMethod => "GET";

            public override string RestPath => restPath;

            /// <summary>
            /// Only these two parameters are registered. The library's People requests also
            /// register the standard parameters, such as alt, fields, key and quotaUser.
            /// </summary>
            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("resourceName", new Parameter { Name = "resourceName", IsRequired = true, ParameterType = "path" });
                RequestParameters.Add("personFields", new Parameter { Name = "personFields", IsRequired = false, ParameterType = "query" });
            }
        }

        public class GetRequest : PersonFieldsRequest<Data.Person>
        {
            public GetRequest(IClientService service, string resourceName, string restPath) : base(service, resourceName, restPath)
            {
            }

            public override string MethodName => "get";
        }

        public class ConnectionsResource
        {
            private readonly IClientService service;

            public ConnectionsResource(IClientService service)
            {
                this.service = service;
            }

            public virtual ListRequest List(string resourceName)
            {
                return new ListRequest(service, resourceName, "v1/{+resourceName}/connections");
            }

            /// <summary>
            /// Unlike the library's connections.list, this request has no PageSize, PageToken or
            /// SortOrder. Only the first page the service returns can be asked for.
            /// </summary>
            public class ListRequest : PersonFieldsRequest<Data.ListConnectionsResponse>
            {
                public ListRequest(IClientService service, string resourceName, string restPath) : base(service, resourceName, restPath)
                {
                }

                public override string MethodName => "list";
            }
        }
    }
}

namespace Google.Apis.PeopleService.v1.Data
{
    public class Person
    {
        [JsonProperty("emailAddresses")]
        public virtual IList<EmailAddress> EmailAddresses { get; set; }
    }

    public class EmailAddress
    {
        [JsonProperty("value")]
        public virtual string Value { get; set; }
    }

    /// <summary>
    /// The library's response also has nextPageToken and totalPeople. Without them, a caller here
    /// cannot see that more connections remain.
    /// </summary>
    public class ListConnectionsResponse
    {
        [JsonProperty("connections")]
        public virtual IList<Person> Connections { get; set; }
    }
}
