using System;
using System.Runtime.Serialization;

namespace CppModuleRuntime
{
	/// <exclude />
	[Serializable]
	internal class Exception : System.Exception
	{
		/// <exclude />
		protected Exception(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <exclude />
		public Exception(string message, System.Exception innerException)
			: base(message, innerException)
		{
		}

		/// <exclude />
		public Exception(string message)
			: base(message)
		{
		}
	}
}
