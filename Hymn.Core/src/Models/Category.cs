#region using

using System.Collections.Generic;
using System.ComponentModel;

using Hymn.ServiceEngine.Models;
using Newtonsoft.Json;
using SQLite;

#endregion

namespace Hymn.Models
{
    public class Category
    {
        public string Name { get; set; }
        /// <summary>
        /// Only this class can replace the list; callers can still add to or remove from it.
        /// </summary>
        public List<string> Items { get; private set; }
    }

    /// <summary>
    /// A category of the catalogue's category step.
    /// </summary>
    public class HymnCategory : Category { }
}
