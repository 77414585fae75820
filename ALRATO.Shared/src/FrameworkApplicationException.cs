/*
 * Application exception with a severity and an optional MLKey. Every constructor chains to the
 * string, severity and inner-exception one. The MLKeyText variants pass its Text as the message
 * and keep its Key. Only Severity is written during serialization, under "severity", and MLKey is
 * not written.
 */
using LorlaRio.FrameworkExceptions.MultiLanguage;
using System;
using System.Runtime.Serialization;

namespace ALRATO.Shared {
	[Serializable]
	[DocfxBrowsable]
	public class FrameworkApplicationException : ApplicationException {
		[DocfxBrowsable]
		public int Severity { get; }
		[DocfxBrowsable]
		public MLKey MLKey { get; }
		[DocfxBrowsable]
		public FrameworkApplicationException(string msg) : this(msg, 0, null) {

		}

		[DocfxBrowsable]
		public FrameworkApplicationException(string msg, int severity) : this(msg, severity, null) {

		}

		[DocfxBrowsable]
        public FrameworkApplicationException(string msg, Exception innerEx) : this(msg, 0, innerEx) {
        }

		[DocfxBrowsable]
        public FrameworkApplicationException(string msg, int severity, Exception innerEx):base(msg, innerEx) {
            // A severity of 0 means unspecified and is taken from an inner
            // FrameworkApplicationException, otherwise it stays 0. Example: wrapping an inner
            // exception of severity 3 with severity 0 gives 3, and passing 2 gives 2.
            if(severity == 0) {
                FrameworkApplicationException ex = innerEx as FrameworkApplicationException;
                if(ex != null) {
                    Severity = ex.Severity;
                }
                else {
                    Severity = severity;
                }
            }
            else {
                Severity = severity;
            }
        }

		[DocfxBrowsable]
		public FrameworkApplicationException(MLKeyText mlkeyText) : this(mlkeyText, 0, null) {
		}

		[DocfxBrowsable]
		public FrameworkApplicationException(MLKeyText mlkeyText, int severity) : this(mlkeyText, severity, null) {
		}

		[DocfxBrowsable]
		public FrameworkApplicationException(MLKeyText mlkeyText, Exception innerEx) : this(mlkeyText, 0, innerEx) {
		}

		[DocfxBrowsable]
		public FrameworkApplicationException(MLKeyText mlkeyText, int severity, Exception innerEx) : this(mlkeyText?.Text, severity, innerEx) {
			// Set after the chained constructor runs, because that constructor takes no key; a
			// null mlkeyText leaves MLKey null.
			MLKey = mlkeyText?.Key;
		}

		public FrameworkApplicationException(SerializationInfo info, StreamingContext context) : base(info, context) {
			Severity = info.GetInt32("severity");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			info.AddValue("severity", Severity);
		}
	}

}
