// Stand-in for Google's YouTube Data API v3 client (Google.Apis.YouTube.v3), which no registry here
// serves: the part that the plugin calls, written on the served Google.Apis package, so that it makes
// YouTube's real HTTP requests under BaseClientService.Initializer.BaseUri.
using System.Collections.Generic;
using System.IO;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Google.Apis.YouTube.v3.Data;

namespace Google.Apis.YouTube.v3
{
    public class YouTubeService : BaseClientService
    {
        public YouTubeService(Initializer initializer) : base(initializer)
        {
            Channels = new ChannelsResource(this);
            Videos = new VideosResource(this);
            VideoCategories = new VideoCategoriesResource(this);
            Captions = new CaptionsResource(this);
        }

        /// <summary>
        /// The real Scope class holds several more scope constants, such as read-only, upload and
        /// force-SSL; this one has only the full youtube scope.
        /// </summary>
        public static class Scope
        {
            public const string Youtube = "https://www.googleapis.com/auth/youtube";
        }

        public override string Name => "youtube";
        public override string BaseUri => BaseUriOverride ?? "https://youtube.googleapis.com/";
        public override string BasePath => "";
        public override string BatchUri => BaseUri + "batch";
        public override string BatchPath => "batch";
        public override IList<string> Features => new string[0];

        public virtual ChannelsResource Channels { get; }
        public virtual VideosResource Videos { get; }
        public virtual VideoCategoriesResource VideoCategories { get; }
        public virtual CaptionsResource Captions { get; }
    }

    /// <summary>
    /// A GET request of YouTube's API, whose query parameters are its properties with a
    /// RequestParameter attribute.
    /// </summary>
    public abstract class YouTubeListRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        private readonly string[] _parameterNames;

        protected YouTubeListRequest(IClientService service, string part, string restPath, params string[] parameterNames) : base(service)
        {
            Part = part;
            RestPath = restPath;
            _parameterNames = parameterNames;
            InitParameters();
        }

        /// <summary>
        /// Only part and the names passed in are registered, whereas the real requests register
        /// every query parameter that their method accepts.
        /// </summary>
        protected override void InitParameters()
        {
            base.InitParameters();
            RequestParameters.Add("part", new Parameter { Name = "part", IsRequired = true, ParameterType = "query" });
            foreach (var name in _parameterNames)
                RequestParameters.Add(name, new Parameter { Name = name, IsRequired = false, ParameterType = "query" });
        }

        [RequestParameter("part", RequestParameterType.Query)]
        public virtual string Part { get; }

        public override string MethodName => "list";
        public override string HttpMethod => "GET";
        public override string RestPath { get; }
    }

    /// <summary>
    /// A resumable upload of a resource's media, posted with the resource's metadata.
    /// </summary>
    public abstract class YouTubeMediaUpload<TResource> : ResumableUpload<TResource, TResource>
    {
        protected YouTubeMediaUpload(IClientService service, string path, TResource body, string part, Stream stream, string contentType)
            : base(service, path, "POST", stream, contentType)
        {
            Body = body;
            Part = part;
        }

        [RequestParameter("part", RequestParameterType.Query)]
        public virtual string Part { get; }
    }

    public class ChannelsResource
    {
        private readonly IClientService _service;

        public ChannelsResource(IClientService service) => _service = service;

        /// <summary>
        /// Here part is one plain string; the real List takes a Repeatable&lt;string&gt;.
        /// </summary>
        public virtual ListRequest List(string part) => new ListRequest(_service, part);

        public class ListRequest : YouTubeListRequest<ChannelListResponse>
        {
            public ListRequest(IClientService service, string part) : base(service, part, "youtube/v3/channels", "mine")
            {
            }

            [RequestParameter("mine", RequestParameterType.Query)]
            public virtual bool? Mine { get; set; }
        }
    }

    public class VideoCategoriesResource
    {
        private readonly IClientService _service;

        public VideoCategoriesResource(IClientService service) => _service = service;

        public virtual ListRequest List(string part) => new ListRequest(_service, part);

        public class ListRequest : YouTubeListRequest<VideoCategoryListResponse>
        {
            public ListRequest(IClientService service, string part) : base(service, part, "youtube/v3/videoCategories", "regionCode", "hl")
            {
            }

            [RequestParameter("regionCode", RequestParameterType.Query)]
            public virtual string RegionCode { get; set; }

            [RequestParameter("hl", RequestParameterType.Query)]
            public virtual string Hl { get; set; }
        }
    }

    public class VideosResource
    {
        private readonly IClientService _service;

        public VideosResource(IClientService service) => _service = service;

        /// <summary>
        /// A resumable upload of the video's bytes with its metadata.
        /// </summary>
        public virtual InsertMediaUpload Insert(Video body, string part, Stream stream, string contentType) =>
            new InsertMediaUpload(_service, body, part, stream, contentType);

        public class InsertMediaUpload : YouTubeMediaUpload<Video>
        {
            public InsertMediaUpload(IClientService service, Video body, string part, Stream stream, string contentType)
                : base(service, "upload/youtube/v3/videos", body, part, stream, contentType)
            {
            }
        }
    }

    public class CaptionsResource
    {
        private readonly IClientService _service;

        public CaptionsResource(IClientService service) => _service = service;

        /// <summary>
        /// A resumable upload of a caption track for the video that its snippet names.
        /// </summary>
        public virtual InsertMediaUpload Insert(Caption body, string part, Stream stream, string contentType) =>
            new InsertMediaUpload(_service, body, part, stream, contentType);

        public class InsertMediaUpload : YouTubeMediaUpload<Caption>
        {
            public InsertMediaUpload(IClientService service, Caption body, string part, Stream stream, string contentType)
                : base(service, "upload/youtube/v3/captions", body, part, stream, contentType)
            {
            }

            [RequestParameter("sync", RequestParameterType.Query)]
            public virtual bool? Sync { get; set; }
        }
    }
}
