using System;
using Microsoft.Xna.Framework;

namespace Simian.Serialization {

	/// <summary>
	/// Marks an object to not be serialized, e.g. from the DataSerializer class
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class DoNotSerialize : Attribute {

	}

	/// <summary>
	/// Marks an object to not be verified by checksum, e.g. by DataSerializer class
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class DoNotChecksum : Attribute {

	}

	/// <summary>
	/// Marks an object as being marked with a specific serialization id, for example the
	/// "beginning of file" id in DataSerializer
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class SerializerId : Attribute {

	}

	/// <summary>
	/// Marks an object as a serializer for a specific type
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class SerializerAttribute : Attribute {
		/// <summary>
		/// Read only inside this assembly; AllowMultiple lets one serializer class declare several
		/// types.
		/// </summary>
		internal Type SerializesType;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="serializesType">The type to serialize</param>
		public SerializerAttribute(Type serializesType) {
			// The type is stored as given; nothing here checks it for null.
			SerializesType = serializesType;
		}
	}

}
