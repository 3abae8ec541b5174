/*
 * Maps an iTunes chart feed onto plain classes for System.Text.Json: the root holds a feed whose
 * entry list gives each chart item's id, name, artist, images, release date and category, most of
 * them as label strings.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Music
{
   /// <summary>
   /// Lowercase property names match the feed's keys as written; keys with the im: prefix are
   /// mapped through JsonPropertyName instead.
   /// </summary>
   public class ItunesChartJson
   {
      public Feed feed { get; set; }
   }

   public class ItunesChartItem
   {
      public Id id { get; set; }
      [JsonPropertyName("im:name")]
      public ImName imname { get; set; }
      [JsonPropertyName("im:artist")]
      public ImArtist imartist { get; set; }
      [JsonPropertyName("im:image")]
      public List<ImImage>? imimage { get; set; }
      [JsonPropertyName("im:releaseDate")]
      public ImReleaseDate imreleasedate { get; set; }
      public Category category { get; set; }
   }

   public class IdAttributes
   {
      [JsonPropertyName("im:id")]
      [JsonConverter(typeof(LongToStringJsonConverter))]
      public long id { get; set; }
   }

   public class Id
   {
      public IdAttributes attributes { get; set; }
   }

   public class ImName
   {
      public string label { get; set; }
   }

   public class ImArtist
   {
      public string label { get; set; }
   }

   public class ImImage
   {
      public string label { get; set; }
   }

   public class ImReleaseDate
   {
      public string label { get; set; }
   }

   public class CategoryAttributes
   {
      public string label { get; set; }
   }

   public class Category
   {
      public CategoryAttributes attributes { get; set; }
   }

   public class Feed
   {
      public List<ItunesChartItem> entry { get; set; }
   }
}
