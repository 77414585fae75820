/*
 * Help topic whose RelativeUrl joins "doc/", the page name, ".html" and an optional anchor.
 */
using System;

namespace LorlaRio.FrameworkExceptions
{
   public class HelpTopic : IHelpTopic
   {
      public HelpTopic(string url, string anchor = null)
      {
         Url = url;
         var cleanAnchor = anchor?.TrimStart('#');
         // Leading '#' marks are stripped and one is added back: "##intro" gives "#intro"; blank
         // gives null, so no anchor is appended.
         Anchor = string.IsNullOrWhiteSpace(cleanAnchor) ? null : "#" + cleanAnchor;
      }

      public HelpTopic(HelpTopic topic, string anchor) : this(topic.Url, anchor) { }

      public string Url { get; }

      public string Anchor { get; }

      public string RelativeUrl => "doc/" + Url + ".html" + Anchor;

      public override string ToString()
      {
         return RelativeUrl;
      }
   }
}
