using App.Data;

namespace App.Data
{
    public sealed class StringTag : DirectoryNode
    {
        public StringTag()
        {
        }
        public StringTag(string name) : base(name)
        {
        }
        protected override string GenerateDefaultName()
        {
            return StringTable.ReadString(26886);
        }
    }
}
