using System;
using System.Runtime.Serialization;

namespace CppModuleRuntime
{
	/// <exclude />
	[Serializable]
	internal class OpenMPWithMultipleAppdomainsException : System.Exception
	{
		/// <exclude />
		protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <exclude />
		public OpenMPWithMultipleAppdomainsException()
		{
		}
	}
}
