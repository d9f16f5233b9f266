/*
 * Sealed directory node whose only added behaviour is a default name, looked up by numeric ID in
 * the string table.
 */
using App.Data;

namespace App.Data
{
    public sealed class ArtistNode : DirectoryNode
    {
        public ArtistNode()
        {
        }
        public ArtistNode(string name) : base(name)
        {
        }
        protected override string GenerateDefaultName()
        {
            return StringTable.ReadString(26886);
        }
    }
}
