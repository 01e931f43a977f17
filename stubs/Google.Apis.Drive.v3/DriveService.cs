// Stand-in for Google.Apis.Drive.v3, the Google Drive v3 client library, which no registry here
// serves. It holds only the members the Google Drive action (006) calls, built on the served
// Google.Apis requests: files.list, files.create and the resumable media upload are sent as REST
// calls to the service's BaseUri (Google's, unless the initializer names another).
using System.Collections.Generic;
using System.IO;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Drive.v3
{
    public class DriveService : BaseClientService
    {
        public DriveService(Initializer initializer) : base(initializer)
        {
            Files = new FilesResource(this);
        }

        public virtual FilesResource Files { get; }

        public override string Name => "drive";

        public override string BaseUri => GetEffectiveUri(BaseUriOverride, "https://www.googleapis.com/drive/v3/");

        public override string BasePath => "drive/v3/";

        public override string BatchUri => GetEffectiveUri(null, "https://www.googleapis.com/batch/drive/v3");

        public override string BatchPath => "batch/drive/v3";

        public override IList<string> Features => new string[0];

        public static class Scope
        {
            public const string Drive = "https://www.googleapis.com/auth/drive";

            public const string DriveFile = "https://www.googleapis.com/auth/drive.file";
        }
    }

    public class FilesResource
    {
        private readonly IClientService service;

        public FilesResource(IClientService service)
        {
            this.service = service;
        }

        public virtual ListRequest List()
        {
            return new ListRequest(service);
        }

        public virtual CreateRequest Create(Data.File body)
        {
            return new CreateRequest(service, body);
        }

        public virtual CreateMediaUpload Create(Data.File body, Stream stream, string contentType)
        {
            return new CreateMediaUpload(service, body, stream, contentType);
        }

        public class ListRequest : ClientServiceRequest<Data.FileList>
        {
            public ListRequest(IClientService service) : base(service)
            {
                InitParameters();
            }

            [RequestParameter("pageSize", RequestParameterType.Query)]
            public virtual int? PageSize { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }

            [RequestParameter("q", RequestParameterType.Query)]
            public virtual string Q { get; set; }

            [RequestParameter("fields", RequestParameterType.Query)]
            public virtual string Fields { get; set; }

            public override string MethodName => "list";

            public override string HttpMethod => "GET";

            public override string RestPath => "files";

            /// <summary>
            /// Only these four query parameters are registered. The library's files.list also
            /// registers the standard ones, such as alt, key, prettyPrint and quotaUser, and more
            /// of its own, such as orderBy and spaces.
            /// </summary>
            protected override void InitParameters()
            {
                base.InitParameters();
                foreach (var name in new[] { "pageSize", "pageToken", "q", "fields" })
                {
                    RequestParameters.Add(name, new Parameter { Name = name, IsRequired = false, ParameterType = "query" });
                }
            }
        }

        public class CreateRequest : ClientServiceRequest<Data.File>
        {
            private readonly Data.File body;

            public CreateRequest(IClientService service, Data.File body) : base(service)
            {
                this.body = body;
                InitParameters();
            }

            [RequestParameter("fields", RequestParameterType.Query)]
            public virtual string Fields { get; set; }

            public override string MethodName => "create";

            public override string HttpMethod => "POST";

            public override string RestPath => "files";

            protected override object GetBody()
            {
                return body;
            }

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("fields", new Parameter { Name = "fields", IsRequired = false, ParameterType = "query" });
            }
        }

        /// <summary>
        /// This derives from ResumableUpload&lt;Data.File&gt;, while the library's
        /// CreateMediaUpload derives from ResumableUpload&lt;File, File&gt;. So no ResponseBody or
        /// ResponseReceived hands back the created file, and there is no Fields property to set.
        /// </summary>
        public class CreateMediaUpload : ResumableUpload<Data.File>
        {
            public CreateMediaUpload(IClientService service, Data.File body, Stream stream, string contentType)
                : base(service, "/upload/" + service.BasePath + "files", "POST", stream, contentType)
            {
                Body = body;
            }
        }
    }
}

namespace Google.Apis.Drive.v3.Data
{
    public class File
    {
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        [JsonProperty("name")]
        public virtual string Name { get; set; }

        [JsonProperty("mimeType")]
        public virtual string MimeType { get; set; }

        [JsonProperty("parents")]
        public virtual IList<string> Parents { get; set; }
    }

    public class FileList
    {
        [JsonProperty("files")]
        public virtual IList<File> Files { get; set; }

        [JsonProperty("nextPageToken")]
        public virtual string NextPageToken { get; set; }
    }
}
