/*
 * A DirectoryNode whose GenerateDefaultName override returns a StringTable string, and whose name
 * constructor passes its argument to the base.
 */
namespace App.Data
{
    public sealed class FileHeader : DirectoryNode
    {
        public FileHeader()
        {
        }

        public FileHeader(string name) : base(name)
        {
        }

        protected override string GenerateDefaultName()
        {
            return StringTable.ReadString(26924);
        }
    }
}
