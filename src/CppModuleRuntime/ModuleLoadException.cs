using System;
using System.Runtime.Serialization;

namespace CppModuleRuntime
{
	/// <exclude />
	[Serializable]
	internal class ModuleLoadException : System.Exception
	{
		/// <exclude />
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		/// <exclude />
		protected ModuleLoadException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <exclude />
		public ModuleLoadException(string message, System.Exception innerException)
			: base(message, innerException)
		{
		}

		/// <exclude />
		public ModuleLoadException(string message)
			: base(message)
		{
		}
	}
}
