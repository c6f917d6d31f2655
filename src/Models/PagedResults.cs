using Newtonsoft.Json;
using System.Collections.Generic;


namespace RedirectionManager.Core.Models
{
    /// <summary>
    /// Paged results for redirects.
    /// </summary>
    public class PagedResults
    {
        /// <summary>
        ///  Gets or sets CurrentPage.
        /// </summary>
        [JsonProperty("currentPage")]
        public int CurrentPage { get; set; }

        /// <summary>
        /// Gets or sets SetSize.
        /// </summary>
        [JsonProperty("setSize")]
        public int SetSize { get; set; }

        /// <summary>
        ///  Gets or sets TotalRecords.
        /// </summary>
        [JsonProperty("totalRecords")]
        public int TotalRecords { get; set; }

        /// <summary>
        /// Gets or sets Records.
        /// </summary>
        [JsonProperty("records")]
        public IEnumerable<Redirect>? Records { get; set; }
    }
}
