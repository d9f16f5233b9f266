/*
 * A DirectoryNode whose GenerateDefaultName override returns a StringTable string, and whose name
 * constructor passes its argument to the base.
 */
namespace App.Data
{
    public sealed class FileFooter : DirectoryNode
    {
        public FileFooter()
        {
        }

        public FileFooter(string name) : base(name)
        {
        }

        protected override string GenerateDefaultName()
        {
            return StringTable.ReadString(26957);
        }
    }
}
