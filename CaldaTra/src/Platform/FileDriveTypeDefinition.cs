/*
 * Identifies where files are loaded from: a drive type plus, for drives embedded in an assembly,
 * the assembly name, serialized as protobuf fields 1 and 2. Equality and hashing use both values,
 * so definitions can act as dictionary or set keys.
 */
using System;

using ProtoBuf;


namespace CaldaTra.Platform
{
    [ProtoContract]
    public class FileDriveTypeDefinition
    {
        [ProtoMember(1)]
        public FileDriveType DriveType { get; set; }

        [ProtoMember(2)]
        public string AssemblyName { get; set; }


        /// <summary>
        /// Leaves both properties at their defaults for protobuf-net to fill during
        /// deserialization.
        /// </summary>
        public FileDriveTypeDefinition() { }
        public FileDriveTypeDefinition(FileDriveType driveType)
        {
            DriveType = driveType;
            AssemblyName = string.Empty;
        }
        /// <summary>
        /// Giving only an assembly name implies the embedded-in-assembly drive type.
        /// </summary>
        public FileDriveTypeDefinition(string assemblyName)
        {
            DriveType = FileDriveType.EmbeddedInAssembly;
            AssemblyName = assemblyName;
        }
        public FileDriveTypeDefinition(string assemblyName, FileDriveType fileDriveType)
        {
            DriveType = fileDriveType;
            AssemblyName = assemblyName;
        }

        public override int GetHashCode()
        {
            // Mixes both fields with the 17/23 scheme, and null or empty names both add 0; e.g. a
            // drive type hashing to 2 with an empty name gives (17*23+2)*23 = 9039.
            int hashCode = 17;
            unchecked
            {
                hashCode = hashCode * 23 + DriveType.GetHashCode();
                hashCode = hashCode * 23 + (string.IsNullOrEmpty(AssemblyName) ? 0 : AssemblyName.GetHashCode());
            }
            return hashCode;
        }
        public override bool Equals(object obj)
        {
            var def = obj as FileDriveTypeDefinition;
            if (def != null)
            {
                return string.Equals(AssemblyName, def.AssemblyName)
                    && DriveType.Equals(def.DriveType);
            }
            return false;
        }
        public override string ToString()
        {
            return DriveType.ToString() + " " + AssemblyName;
        }
    }
}
