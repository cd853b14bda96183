/*
 * Pairs a tag's full name with its short name; the parameterless constructor leaves both null.
 */
using ProtoBuf;

namespace CaldaTra.Engine.Tagging {
    public class TagDefinition {
        public string TagFullName { get; set; }
        public string TagShortName { get; set; }

        public TagDefinition() {

        }

        public TagDefinition(string fullName, string shortName) {
            TagFullName = fullName;
            TagShortName = shortName;
        }
    }
}
