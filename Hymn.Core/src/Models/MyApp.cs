/*
 * An app entry data contract in which each member serializes under the camel-case name in its
 * DataMember attribute, not under the property name.
 */
using System.Runtime.Serialization;

namespace Hymn.Models
{
    /// <summary>
    /// Members without DataMember would be left out by DataContractSerializer.
    /// </summary>
    [DataContract]
    public class MyApp
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "packageName")]
        public string PackageName { get; set; }
        [DataMember(Name = "imageUrl")]
        public string ImageUrl { get; set; }
        [DataMember(Name = "imageName")]
        public string ImageName { get; set; }
        [DataMember(Name = "url")]
        public string Url { get; set; }
        [DataMember(Name = "desc")]
        public string Desc { get; set; }
    }
}
