// Stand-in for Google's YouTube Data API v3 client: its data classes, under the API's JSON names
// (see YouTubeService.cs).
using System.Collections.Generic;
using Google.Apis.Requests;
using Newtonsoft.Json;

namespace Google.Apis.YouTube.v3.Data
{
    public class Video : IDirectResponseSchema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("snippet")] public virtual VideoSnippet Snippet { get; set; }
        [JsonProperty("status")] public virtual VideoStatus Status { get; set; }
        [JsonProperty("etag")] public virtual string ETag { get; set; }
    }

    public class VideoSnippet
    {
        [JsonProperty("title")] public virtual string Title { get; set; }
        [JsonProperty("description")] public virtual string Description { get; set; }
        [JsonProperty("tags")] public virtual IList<string> Tags { get; set; }
        [JsonProperty("categoryId")] public virtual string CategoryId { get; set; }
    }

    public class VideoStatus
    {
        [JsonProperty("privacyStatus")] public virtual string PrivacyStatus { get; set; }
    }

    /// <summary>
    /// Unlike the real client's Channel, this class does not implement IDirectResponseSchema and
    /// has no ETag property.
    /// </summary>
    public class Channel
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("status")] public virtual ChannelStatus Status { get; set; }
    }

    public class ChannelStatus
    {
        [JsonProperty("isLinked")] public virtual bool? IsLinked { get; set; }
    }

    public class ChannelListResponse : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<Channel> Items { get; set; }
        [JsonProperty("etag")] public virtual string ETag { get; set; }
    }

    public class VideoCategory
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("snippet")] public virtual VideoCategorySnippet Snippet { get; set; }
    }

    public class VideoCategorySnippet
    {
        [JsonProperty("title")] public virtual string Title { get; set; }
        [JsonProperty("assignable")] public virtual bool? Assignable { get; set; }
    }

    public class VideoCategoryListResponse : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<VideoCategory> Items { get; set; }
        [JsonProperty("etag")] public virtual string ETag { get; set; }
    }

    public class Caption : IDirectResponseSchema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("snippet")] public virtual CaptionSnippet Snippet { get; set; }
        [JsonProperty("etag")] public virtual string ETag { get; set; }
    }

    public class CaptionSnippet
    {
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("language")] public virtual string Language { get; set; }
        [JsonProperty("videoId")] public virtual string VideoId { get; set; }
        [JsonProperty("isDraft")] public virtual bool? IsDraft { get; set; }
    }
}
