/*
 * Plain data classes for a JSON API: several wrappers carry only a tag property, and nested types
 * describe account roots, team sharing policies, search matches, property groups and sharing
 * details. Property names keep the snake_case keys as written.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Music
{
    public class AccountType
    {
        /// <summary>
        /// The key ".tag" contains a dot and cannot be a C# identifier, so JsonProperty maps it to
        /// tag; the same mapping is repeated on each tag class.
        /// </summary>
        [JsonProperty(".tag")]
        public string tag { get; set; }
    }

    public class RootInfo
    {
        [JsonProperty(".tag")]
        public string tag { get; set; }
        public string root_namespace_id { get; set; }
        public string home_namespace_id { get; set; }
    }

    public class SharedFolderMemberPolicy
    {
        [JsonProperty(".tag")]
        public string tag { get; set; }
    }

    public class SharedFolderJoinPolicy
    {
        [JsonProperty(".tag")]
        public string tag { get; set; }
    }

    public class SharedLinkCreatePolicy
    {
        [JsonProperty(".tag")]
        public string tag { get; set; }
    }

    public class SharingPolicies
    {
        public SharedFolderMemberPolicy shared_folder_member_policy { get; set; }
        public SharedFolderJoinPolicy shared_folder_join_policy { get; set; }
        public SharedLinkCreatePolicy shared_link_create_policy { get; set; }
    }

    public class OfficeAddinPolicy
    {
        [JsonProperty(".tag")]
        public string tag { get; set; }
    }

    public class Team
    {
        public string id { get; set; }
        public string name { get; set; }
        public SharingPolicies sharing_policies { get; set; }
        public OfficeAddinPolicy office_addin_policy { get; set; }
    }

    public class Match
    {
        /// <summary>
        /// Each match pairs a tagged match type with metadata deserialized as a DropboxSong.
        /// </summary>
        public MatchType match_type { get; set; }
        public DropboxSong metadata { get; set; }
    }

    public class MatchType
    {
        [JsonProperty(".tag")]
        public string tag { get; set; }
    }

    public class Field
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public class PropertyGroup
    {
        public string template_id { get; set; }
        /// <summary>
        /// Fields are name and value string pairs; a missing list stays null.
        /// </summary>
        public List<Field> fields { get; set; }
    }

    public class SharingInfo
    {
        public bool read_only { get; set; }
        public string parent_shared_folder_id { get; set; }
        public string modified_by { get; set; }
        /// <summary>
        /// Nullable so an absent key stays null, while read_only defaults to false when missing.
        /// </summary>
        public bool? traverse_only { get; set; }
        public bool? no_access { get; set; }
    }
}
