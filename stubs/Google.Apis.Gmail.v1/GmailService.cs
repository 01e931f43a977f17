// Stand-in for Google.Apis.Gmail.v1, the Gmail v1 client library, which no registry here serves.
// It holds only the members the Gmail action (017) calls, built on the served Google.Apis
// requests: users.messages.send is sent as a REST call to the service's BaseUri (Google's, unless
// the initializer names another).
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Gmail.v1
{
    public class GmailService : BaseClientService
    {
        public GmailService(Initializer initializer) : base(initializer)
        {
            Users = new UsersResource(this);
        }

        public virtual UsersResource Users { get; }

        public override string Name => "gmail";

        public override string BaseUri => GetEffectiveUri(BaseUriOverride, "https://gmail.googleapis.com/");

        public override string BasePath => "";

        public override string BatchUri => GetEffectiveUri(null, "https://gmail.googleapis.com/batch");

        public override string BatchPath => "batch";

        public override IList<string> Features => new string[0];

        public static class Scope
        {
            public const string GmailSend = "https://www.googleapis.com/auth/gmail.send";
        }
    }

    public class UsersResource
    {
        public UsersResource(IClientService service)
        {
            Messages = new MessagesResource(service);
        }

        public virtual MessagesResource Messages { get; }

        public class MessagesResource
        {
            private readonly IClientService service;

            public MessagesResource(IClientService service)
            {
                this.service = service;
            }

            public virtual SendRequest Send(Data.Message body, string userId)
            {
                return new SendRequest(service, body, userId);
            }

            public class SendRequest : ClientServiceRequest<Data.Message>
            {
                private readonly Data.Message body;

                public SendRequest(IClientService service, Data.Message body, string userId) : base(service)
                {
                    this.body = body;
                    UserId = userId;
                    InitParameters();
                }

                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; private set; }

                public override string MethodName => "send";

                public override string HttpMethod => "POST";

                public override string RestPath => "gmail/v1/users/{userId}/messages/send";

                protected override object GetBody()
                {
                    return body;
                }

                /// <summary>
                /// Only userId is registered. The library's Gmail requests also register the
                /// standard parameters, such as alt, fields, key and quotaUser.
                /// </summary>
                protected override void InitParameters()
                {
                    base.InitParameters();
                    RequestParameters.Add("userId", new Parameter { Name = "userId", IsRequired = true, ParameterType = "path" });
                }
            }
        }
    }
}

namespace Google.Apis.Gmail.v1.Data
{
    /// <summary>
    /// Only id and raw are mapped. The library's Message also carries threadId, labelIds, payload
    /// and more, and those fields are dropped when a response is read here.
    /// </summary>
    public class Message
    {
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        [JsonProperty("raw")]
        public virtual string Raw { get; set; }
    }
}
