using NPoco;
using Newtonsoft.Json;

namespace RedirectionManager.Core.Models
{
    /// <summary>
    /// Redirect model.
    /// </summary>
    [TableName("redirectManagerRedirects")]
    [PrimaryKey("id")]
    [ExplicitColumns]
    public class Redirect
    {
        /// <summary>
        /// Gets or sets the selected redirect id.
        /// </summary>
        [Column("id")]
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [Column("name")]
        [JsonProperty("name")]
        public string? Name { get; set; }

        /// <summary>
        /// Gets or sets the redirect type.
        /// </summary>
        [Column("redirectType")]
        [JsonProperty("redirectType")]
        public string? RedirectType { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        [Column("source")]
        [JsonProperty("source")]
        public string? Source { get; set; }

        /// <summary>
        /// Gets or sets the source format.
        /// </summary>
        [Column("sourceFormat")]
        [JsonProperty("sourceFormat")]
        public string? SourceFormat { get; set; }

        /// <summary>
        /// Gets or sets the destination.
        /// </summary>
        [Column("destination")]
        [JsonProperty("destination")]
        public string? Destination { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ignoreQueryStrings is enabled.
        /// </summary>
        [Column("ignoreQuery")]
        [JsonProperty("ignoreQuery")]
        public bool IgnoreQuery { get; set; }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        [Column("priority")]
        [JsonProperty("priority")]
        public int Priority { get; set; } = 9999;
    }
}
