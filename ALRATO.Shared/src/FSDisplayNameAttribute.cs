/*
 * Attaches a display name and a sort order to enum members. The static helpers find the field
 * named like the value and read its first FSDisplayNameAttribute, falling back to the member name
 * or to 0. The non-generic overloads get the name from ToString, and the generic ones from
 * Enum.GetName.
 */
using System;
using System.Reflection;

namespace ALRATO.Shared {
	public class FSDisplayNameAttribute: Attribute {
		private string m_DisplayName;
		private int m_Order;
		public FSDisplayNameAttribute(string displayName, int order = 0) {
			this.m_DisplayName = displayName;
			this.m_Order = order;
		}

		public string DisplayName {
			get { return m_DisplayName; }
		}
		public int Order {
			get { return m_Order; }
		}

		/// <summary>
		/// 从枚举中获取值，非强类型
		/// </summary>
		/// <param name="enumValue"></param>
		/// <returns></returns>
		public static string GetFromEnum(Enum enumValue) {
			string str = enumValue.ToString();
			// For a flags combination or an undefined value, ToString gives text like "A, B" or a
			// number, which matches no field, so an empty string is returned.
			FieldInfo field = enumValue.GetType().GetField(str);

			if (field == null) {
				return string.Empty;
			}

			FSDisplayNameAttribute[] attrs =
				(FSDisplayNameAttribute[])field.GetCustomAttributes(typeof(FSDisplayNameAttribute), false);

			// Only the first attribute counts; a member without one shows its plain member name.
			if (attrs.Length > 0) {
				return attrs[0].DisplayName;
			}
			else {
				return str;
			}
		}

		/// <summary>
		/// 从枚举获取值，强类型
		/// </summary>
		/// <typeparam name="TEnum"></typeparam>
		/// <param name="enumValue"></param>
		/// <returns></returns>
		public static string GetFromEnum<TEnum>(TEnum enumValue) where TEnum : struct, IConvertible {
			// Enum.GetName returns null for values without a member, and the null check keeps that
			// null away from GetField.
			string str = Enum.GetName(typeof(TEnum), enumValue);
			FieldInfo field = str == null ? null : typeof(TEnum).GetField(str);

			if (field == null) {
				return string.Empty;
			}

			FSDisplayNameAttribute[] attrs =
				(FSDisplayNameAttribute[])field.GetCustomAttributes(typeof(FSDisplayNameAttribute), false);

			if (attrs.Length > 0) {
				return attrs[0].DisplayName;
			}
			else {
				return str;
			}
		}

		/// <summary>
		/// Same lookup as GetFromEnum, but returns Order; unmatched values and members without the
		/// attribute both give 0, so they can't be told apart from an explicit order of 0.
		/// </summary>
		public static int GetOrderFromEnum(Enum enumValue) {
			string str = enumValue.ToString();
			FieldInfo field = enumValue.GetType().GetField(str);

			if (field == null) {
				return 0;
			}

			FSDisplayNameAttribute[] attrs =
				(FSDisplayNameAttribute[])field.GetCustomAttributes(typeof(FSDisplayNameAttribute), false);

			if (attrs.Length > 0) {
				return attrs[0].Order;
			}
			else {
				return 0;
			}
		}

		public static int GetOrderFromEnum<TEnum>(TEnum enumValue) where TEnum : struct, IConvertible {
			string str = Enum.GetName(typeof(TEnum), enumValue);
			FieldInfo field = str == null ? null : typeof(TEnum).GetField(str);

			if (field == null) {
				return 0;
			}

			FSDisplayNameAttribute[] attrs =
				(FSDisplayNameAttribute[])field.GetCustomAttributes(typeof(FSDisplayNameAttribute), false);

			if (attrs.Length > 0) {
				return attrs[0].Order;
			}
			else {
				return 0;
			}
		}
	}
}
