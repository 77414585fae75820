using LorlaRio.FSClientLauncher.Services;
using System.Collections.Generic;

namespace LorlaRio.FSClientLauncher.Model
{
	/// <summary>
	/// The Java runtime chosen for a launch: its javaw, the VM arguments configured for its version
	/// and extra classpath entries.
	/// </summary>
	public class JavaRuntime
	{
		private string architecture;

		public JavaRuntime(string javawExePath, IEnumerable<string> vmArguments)
		{
			JavawExePath = javawExePath;
			VmArguments = vmArguments ?? new string[0];
		}

		public string JavawExePath { get; }

		public IEnumerable<string> VmArguments { get; }

		public IEnumerable<string> Libraries { get; } = new List<string>();

		/// <summary>
		/// os.arch of the runtime ("x86", "amd64"), asked once; empty when it can't be told.
		/// </summary>
		public string Architecture => architecture ??= JavaRuntimeService.GetArchitecture(this);
	}
}
