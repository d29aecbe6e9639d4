/*
 * A module-load exception that carries a second, nested exception alongside its inner (primary)
 * one. The nested exception lives in a property, is written into serialization data under the key
 * "NestedException" by GetObjectData and read back by the serialization constructor, so both
 * exceptions survive a serialization round trip. ToString builds one report from the runtime type,
 * the message, the inner exception text and the nested exception text, using empty strings for any
 * part that is null.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security;

namespace CppModuleRuntime
{
	/// <exclude />
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		/// <summary>
		/// Placeholders: {0} is the runtime type, {1} the message, {2} the inner (primary)
		/// exception text and {3} the nested exception text.
		/// </summary>
		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

		private System.Exception nestedException;

		/// <exclude />
		public System.Exception NestedException
		{
			get
			{
				return this.nestedException;
			}
			set
			{
				this.nestedException = value;
			}
		}

		/// <exclude />
		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The key must match the one written in GetObjectData; with a different key the lookup
			// fails instead of restoring the nested exception.
			this.NestedException = (System.Exception)info.GetValue("NestedException", typeof(System.Exception));
			GC.KeepAlive(this);
		}

		/// <exclude />
		public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException)
			: base(message, innerException)
		{
			this.NestedException = nestedException;
		}

		/// <exclude />
		public override string ToString()
		{
			object[] args;
			string nestedExceptionString;
			string innerExceptionString;
			string returnValue;

			nestedExceptionString = null;
			innerExceptionString = null;
			returnValue = null;

			// When there is no inner exception, the primary section is still printed with its
			// start and end markers but is empty between them.
			innerExceptionString = InnerException != null ? InnerException.ToString() : string.Empty;

			nestedExceptionString = NestedException != null ? NestedException.ToString() : string.Empty;

			args = new object[4];

			// GetType gives the runtime type, so a subclass shows its own name; string.Format
			// renders the Type through its ToString.
			args[0] = GetType();
			args[1] = Message != null ? Message : string.Empty;
			args[2] = innerExceptionString != null ? innerExceptionString : string.Empty;
			args[3] = nestedExceptionString != null ? nestedExceptionString : string.Empty;

			returnValue = string.Format(formatString, args);
			GC.KeepAlive(this);
			return returnValue;
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base call is made first so the standard exception fields are stored alongside
			// the extra nested entry.
			base.GetObjectData(info, context);

			info.AddValue("NestedException", this.NestedException, typeof(System.Exception));
			GC.KeepAlive(this);
		}
	}
}
