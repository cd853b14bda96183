/*
 * Names a file by a drive plus a path in which every slash and backslash has been turned into a
 * backtick, so a path written with either separator compares equal. Equals and GetHashCode both
 * use the drive and this path, which lets instances act as dictionary keys. Changing either
 * property of an instance already used as a key changes its hash. Both properties are protobuf
 * members 1 and 2.
 */
using System;
using ProtoBuf;
using CaldaTra.Platform;

namespace CaldaTra.Engine.Referencing
{
	[ProtoContract]
	public class SerializedFileLocation : IEquatable<SerializedFileLocation>
	{
		[ProtoMember(1)]
		public FileDriveTypeDefinition FileLocation { get; set; }

		[ProtoMember(2)]
		public string PlatformIndependentPath { get; set; }

		public SerializedFileLocation()
		{ }

		public SerializedFileLocation(FileDriveTypeDefinition fileLocation, string filePath)
		{
			FileLocation = fileLocation;
			// Only this constructor converts separators; values set through the property or by the
			// protobuf deserializer are kept as given.
			PlatformIndependentPath = ConvertToPlatformIndependent(filePath);
		}

		public override int GetHashCode()
		{
			int hash = 17;
			// Combines the two hashes as 17·23 + drive hash, then ·23 + path hash; ulong-free int
			// arithmetic simply wraps on overflow.
			hash = hash * 23 + FileLocation.GetHashCode();
			hash = hash * 23 + PlatformIndependentPath.GetHashCode();
			return hash;
		}

		public bool Equals(SerializedFileLocation other)
		{
			return FileLocation.Equals(other.FileLocation) && String.Equals(PlatformIndependentPath, other.PlatformIndependentPath);
		}

		private static string ConvertToPlatformIndependent(string toConvert)
		{
			// Example: "Saves/slot1\data.bin" becomes "Saves`slot1`data.bin".
			return toConvert.Replace('\\', '`').Replace('/', '`'); //Replace separators with backtick
		}

		public override bool Equals(object obj)
		{
			SerializedFileLocation other = obj as SerializedFileLocation;
			if (other == null)
				return false;
			else
				return this.Equals(other);
		}

		public override string ToString()
		{
			return FileLocation.ToString() + " " + PlatformIndependentPath.ToString();
		}

	}
}
