/*
 * Marker attribute with no arguments or data; only its presence on a member carries meaning.
 */
using System;

namespace ALRATO.Shared {
	public class DocfxBrowsableAttribute : Attribute {
		public DocfxBrowsableAttribute() {
		}
	}
}
