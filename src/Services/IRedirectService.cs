using System.Collections.Generic;
using RedirectionManager.Core.Models;

namespace RedirectionManager.Core.Services
{
    /// <summary>
    /// Lists, searches, reads, adds, edits and deletes redirect rules.
    /// </summary>
    public interface IRedirectService
    {
        /// <summary>
        /// Gets a page of rules, sorted by name, redirectType, source, destination or priority.
        /// </summary>
        /// <param name="pageNumber">The page, starting at 1.</param>
        /// <param name="setSize">The number of rules on a page.</param>
        /// <param name="orderField">The field to sort by.</param>
        /// <param name="orderDirection">asc or desc.</param>
        /// <returns>The page, with the total number of rules.</returns>
        PagedResults GetByPage(int pageNumber, int setSize = 10, string orderField = "priority", string orderDirection = "asc");

        /// <summary>
        /// Gets a page of the rules whose name, source or destination contains the search text, in any case.
        /// </summary>
        /// <param name="searchTerms">The text to look for.</param>
        /// <param name="pageNumber">The page, starting at 1.</param>
        /// <param name="setSize">The number of rules on a page.</param>
        /// <param name="orderField">The field to sort by.</param>
        /// <param name="orderDirection">asc or desc.</param>
        /// <returns>The page, with the total number of matches.</returns>
        PagedResults SearchByPage(string searchTerms, int pageNumber, int setSize = 10, string orderField = "name", string orderDirection = "asc");

        /// <summary>
        /// Gets all rules, cached for an hour.
        /// </summary>
        /// <returns>The rules, or an empty list when they cannot be read.</returns>
        List<Redirect> GetAll();

        /// <summary>
        /// Gets one rule from the table.
        /// </summary>
        /// <param name="redirectId">The rule's id.</param>
        /// <returns>The rule, or null when there is none with that id.</returns>
        Redirect? GetItem(int redirectId);

        /// <summary>
        /// Adds a rule and refreshes the cached rules.
        /// </summary>
        /// <param name="record">The rule.</param>
        /// <returns>The rule, with its new id.</returns>
        Redirect Insert(Redirect record);

        /// <summary>
        /// Saves a rule's changes and refreshes the cached rules.
        /// </summary>
        /// <param name="redirectId">The rule's id.</param>
        /// <param name="record">The rule's new values.</param>
        /// <returns>The rule.</returns>
        Redirect Update(int redirectId, Redirect record);

        /// <summary>
        /// Deletes a rule and refreshes the cached rules.
        /// </summary>
        /// <param name="recordId">The rule's id.</param>
        void Delete(int recordId);

        /// <summary>
        /// Deletes rules and refreshes the cached rules.
        /// </summary>
        /// <param name="ids">The rules' ids.</param>
        void Delete(int[] ids);
    }
}
