/*
 * Helpers for change notifications and enum reflection: the IsProperty overloads decide whether a
 * PropertyChanged notification concerns given property names, and a null or empty PropertyName
 * counts as a change of all properties; GetAttributes reads attributes declared on the field
 * behind an enum member.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ALRATO.Shared {
	public static class Extensions {
		#region Event
		[DocfxBrowsable]
		public static bool IsProperty(this PropertyChangedEventArgs args, string propertyName) {
			return string.IsNullOrEmpty(args?.PropertyName) || args.PropertyName == propertyName;
		}
		#endregion Event

		#region Generic
		[DocfxBrowsable]
		public static bool IsProperty(this PropertyChangedEventArgs args, params string[] propertyNames) {
			// A call with no names also returns true, so it matches every notification.
			if (string.IsNullOrEmpty(args?.PropertyName) || propertyNames == null || propertyNames.Length == 0) {
				return true;
			}

			return propertyNames.Contains(args.PropertyName);
		}
		#endregion Generic

		#region Enumaration
		public static IEnumerable<TAttribute> GetAttributes<TAttribute>(this Enum value)
			where TAttribute : Attribute {
			Type type = value.GetType();
			// Enum.GetName returns null for a value without a named member, such as a flags
			// combination, so such values yield no attributes instead of reaching GetField.
			string name = Enum.GetName(type, value);
			if(name == null) {
				return Enumerable.Empty<TAttribute>();
			}

			return type.GetField(name)
				.GetCustomAttributes(false)
				.OfType<TAttribute>();
		}
		#endregion
	}
}
