/*
 * Builds a relative help link "doc/{Url}.html{Anchor}". Leading '#' characters are stripped and
 * one is added back, so "intro" and "##intro" both give "#intro", while a blank anchor or "#"
 * alone gives no anchor.
 */
using System;

namespace ALRATO.Shared
{
	public class HelpTopic :IHelpTopic
	{
		public HelpTopic(string url, string anchor = null)
		{
			Url = url;
			Anchor = string.IsNullOrWhiteSpace(anchor?.TrimStart('#'))? null:"#" + anchor.TrimStart('#');
		}
		public HelpTopic(HelpTopic topic, string anchor): this(topic.Url, anchor)
		{
		}

		public string Url { get; }

		public string Anchor { get; }

		public string RelativeUrl
		{
			get { return "doc/" + Url + ".html" + Anchor; }
		}

		public override string ToString()
		{
			return RelativeUrl;
		}
	}
}
