/*
 * Exception with an integer ErrorCode that stays -1 unless a code is given, can be changed after
 * construction and is kept through serialization under "errorCode".
 */
using System;
using System.Runtime.Serialization;

namespace ALRATO.Shared {
	/// <summary>
	/// 自定义异常类，方便异常处理，可定义错误代码当发生异常时
	/// </summary>
	[Serializable]
	public class FrameworkException : Exception {
		private int errorCode = -1;

		public FrameworkException(string info) : base(info) {
		}

		public FrameworkException(string info, Exception inner) : base(info, inner) { }

		public FrameworkException(string info, int errorCode) : base(info) {
			ErrorCode = errorCode;
		}

		public FrameworkException(string info, int errorCode, Exception inner) : base(info, inner) {
			ErrorCode = errorCode;
		}

		public int ErrorCode {
			get {
				return errorCode;
			}
			set {
				errorCode = value;
			}
		}

		/// <summary>
		/// GetInt32 throws if the serialized data has no "errorCode" entry; GetObjectData always
		/// writes one.
		/// </summary>
		public FrameworkException(SerializationInfo info, StreamingContext context) : base(info, context) {
			errorCode = info.GetInt32("errorCode");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			info.AddValue("errorCode", errorCode);
		}
	}
}
