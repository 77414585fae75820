using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace ALRATO.Shared
{
	public static class FSUtils
	{
		/// <summary>
		/// The message, type and stack trace of the exception and of each inner exception.
		/// </summary>
		public static string BuildExceptionString(Exception ex)
		{
			var sb = new StringBuilder();
			for (var e = ex; e != null; e = e.InnerException)
			{
				if (e != ex)
				{
					sb.AppendLine("--- Inner exception ---");
				}
				sb.AppendLine(e.GetType().FullName + ": " + e.Message);
				if (e.StackTrace != null)
				{
					sb.AppendLine(e.StackTrace);
				}
			}
			return sb.ToString().TrimEnd();
		}

		/// <summary>
		/// Waits for the named mutex, shared by all processes of the user; Dispose releases it.
		/// Backslashes, as in a path, are not allowed in a mutex name and become '_'.
		/// </summary>
		public static IDisposable GetMutex(string name)
		{
			return new NamedMutexLock("FSMutex_" + name.Replace('\\', '_').Replace('/', '_'));
		}

		private sealed class NamedMutexLock : IDisposable
		{
			private readonly Mutex mutex;

			public NamedMutexLock(string name)
			{
				mutex = new Mutex(false, name);
				try
				{
					mutex.WaitOne();
				}
				catch (AbandonedMutexException)
				{
					// the other owner ended without releasing it: the mutex is ours now
				}
			}

			public void Dispose()
			{
				mutex.ReleaseMutex();
				mutex.Dispose();
			}
		}

		/// <summary>
		/// Joins the arguments to one command line that a Windows program parses back to the same
		/// arguments: quotes around those with blanks or quotes, backslashes doubled before a quote.
		/// </summary>
		public static string EscapeCommandLineArgs(IEnumerable<string> args)
		{
			return String.Join(" ", args.Select(EscapeCommandLineArg));
		}

		private static string EscapeCommandLineArg(string arg)
		{
			if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
			{
				return arg;
			}
			var sb = new StringBuilder("\"");
			var backslashes = 0;
			foreach (var c in arg)
			{
				if (c == '\\')
				{
					backslashes++;
					continue;
				}
				// backslashes before a quote are doubled, and the quote gets one of its own
				sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
				sb.Append(c);
				backslashes = 0;
			}
			// the closing quote follows: backslashes before it are doubled
			sb.Append('\\', backslashes * 2);
			return sb.Append('"').ToString();
		}
	}
}
